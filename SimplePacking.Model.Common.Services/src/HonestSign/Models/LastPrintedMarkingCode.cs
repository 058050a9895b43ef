namespace SimplePacking.Model.Common.Services.HonestSign.Models
{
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
