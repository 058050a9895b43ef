/*
 * Entity Framework entities of the statistics database, nested as pallet, box, portion. Each child
 * holds its parent's id and a navigation back to it, the naming EF uses by convention for
 * one-to-many links. Each parent starts with an empty child list, so a new object can be filled
 * without a null check.
 */
using System;
using System.Collections.Generic;

namespace SimplePacking.Model.Common.Services.Aggregation.Models
{
    public class AggregationPallet
    {
        public int AggregationPalletId { get; set; }
        public string TPIC { get; set; }
        public DateTime DateTime { get; set; }
        public bool IsClosed { get; set; }
        /// <summary>
        /// Holds an AggregationPackingMode as its byte value; for example, 2 means AggregationTree.
        /// </summary>
        public byte PackingMode { get; set; }
        public List<AggregationBox> AggregationBoxes { get; set; } = new List<AggregationBox>();
    }

    public class AggregationBox
    {
        public int AggregationBoxId { get; set; }
        public int AggregationPalletId { get; set; }
        public AggregationPallet AggregationPallet { get; set; }
        public string TPIC { get; set; }
        public DateTime DateTime { get; set; }
        public bool IsClosed { get; set; }
        public List<AggregationPortion> AggregationPortions { get; set; } = new List<AggregationPortion>();
    }

    public class AggregationPortion
    {
        public int AggregationPortionId { get; set; }
        public int AggregationBoxId { get; set; }
        public AggregationBox AggregationBox { get; set; }
        public string TP { get; set; }
        public string? OrderCode { get; set; }
        public string GTIN { get; set; }
        public string Name { get; set; }
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Nullable members such as this one, the weights and the order code map to columns that
        /// may be empty. TP, by contrast, is made required in StatisticsDataContext.
        /// </summary>
        public DateTime? ProductionDate { get; set; }
        public bool IsWeight { get; set; }
        public decimal? GrossWeight { get; set; }
        public decimal? NetWeight { get; set; }
        public int SequenceNumber { get; set; }
        public bool ValidatedByScanner { get; set; }
        public int? BulkIssueOrderId { get; set; }
        public string? ProductionTaskId { get; set; }

        /// <summary>
        /// Null: not known yet; empty: no such document.
        /// </summary>
        public string? UtilisationDisplay { get; set; }
        public string? CirculationDisplay { get; set; }
    }
}
