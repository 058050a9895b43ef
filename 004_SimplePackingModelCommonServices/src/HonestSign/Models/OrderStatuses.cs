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

    public class OrderStatuses
    {
        public static OrderStatuses Instance { get; } = new OrderStatuses();

        public OrderStatus ErrorStatus { get; } = new OrderStatus { ApiName = "ERROR", IsError = true };
    }

    /// <summary>
    /// The last code printed for a GTIN, kept in the statistics database.
    /// </summary>
    public class LastPrintedMarkingCode
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string Gtin { get; set; }
        public string Code { get; set; }
    }
}

namespace SimplePacking.Model.Common.Services.HonestSign.Models
{
    /// <summary>
    /// A marking code as the office hands it to a device.
    /// </summary>
    public class ExchangeMarkingCode
    {
        public string Code { get; set; }
        public string Gtin { get; set; }
        public int? BulkIssueOrderId { get; set; }
        public System.DateTime? ExpirationDate { get; set; }
    }

    public class WriteMarkingCodesResult
    {
        public int AddedCodes { get; set; }
        public int SkippedCodes { get; set; }
    }
}
