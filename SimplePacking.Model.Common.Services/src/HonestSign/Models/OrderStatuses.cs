/*
 * One shared instance exposes a single ErrorStatus object, flagged IsError, for issue orders.
 */
namespace SimplePacking.Model.Common.Services.HonestSign.Models
{
    public class OrderStatuses
    {
        public static OrderStatuses Instance { get; } = new OrderStatuses();

        public OrderStatus ErrorStatus { get; } = new OrderStatus { ApiName = "ERROR", IsError = true };
    }
}
