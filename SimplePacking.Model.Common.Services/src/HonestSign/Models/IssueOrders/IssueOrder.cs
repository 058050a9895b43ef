using System;
using System.Collections.Generic;

namespace SimplePacking.Model.Common.Services.HonestSign.Models.IssueOrders
{
    /// <summary>
    /// An order for marking codes placed for one device.
    /// </summary>
    public class IssueOrder
    {
        public int IssueOrderId { get; set; }
        public Device Device { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The codes of a closed order have been exported to its device.
        /// </summary>
        public bool IsExported { get; set; }
        public List<ProductData> ProductDatas { get; set; } = new List<ProductData>();
    }

    public class Device
    {
        public int DeviceId { get; set; }
        public string? DeviceCode { get; set; }
        public string Name { get; set; }
    }

    public class ProductData
    {
        public int ProductDataId { get; set; }
        public int? IssueOrderId { get; set; }
        public string? Gtin { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// A marking code in the local store.
    /// </summary>
    public class Code
    {
        public int CodeId { get; set; }

        /// <summary>
        /// The code up to the weight marker, as AggregationService looks it up.
        /// </summary>
        public string Value { get; set; }
        public string Gtin { get; set; }
        public int ProductDataId { get; set; }
        public int? BulkIssueOrderId { get; set; }
        public DateTime? ProductionDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
