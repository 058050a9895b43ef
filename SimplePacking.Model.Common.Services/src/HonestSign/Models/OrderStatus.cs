namespace SimplePacking.Model.Common.Services.HonestSign.Models
{
    /// <summary>
    /// Status of an issue order, stored with the order.
    /// </summary>
    public class OrderStatus
    {
        public string ApiName { get; set; }
        public bool IsClosed { get; set; }
        public bool IsError { get; set; }
    }
}
