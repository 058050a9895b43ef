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
}
