/*
 * Request, result and read-only tree types exchanged through IAggregationService: a request to add
 * one portion, counters from merge and cleanup, counts of unclosed items, and a pallet-box-portion
 * tree of DTOs. The DTO tree mirrors the entities without their back references to parents, so it
 * can only be walked downward.
 */
using System;
using System.Collections.Generic;

namespace SimplePacking.Model.Common.Services.Aggregation.Models
{
    /// <summary>
    /// Stored as a byte in AggregationPallets.PackingMode.
    /// </summary>
    public enum AggregationPackingMode : byte
    {
        /// <summary>
        /// These numbers are persisted, so changing them would make stored pallets read back as a
        /// different mode.
        /// </summary>
        Single = 0,
        Group = 1,
        AggregationTree = 2
    }

    public class AddAggregationPortionRequest
    {
        public AggregationPackingMode PackingMode { get; set; }
        public string Tp { get; set; }
        public string Gtin { get; set; }
        public string ProductName { get; set; }
        public bool ValidatedByScanner { get; set; }
        public int SequenceNumber { get; set; }
        public decimal? GrossWeight { get; set; }
        public decimal? NetWeight { get; set; }
    }

    public class MergeStatisticsResult
    {
        public int AddedPortions { get; set; }
        public int SkippedDuplicatePortions { get; set; }
        public int SkippedNonHonestSignPortions { get; set; }
    }

    public class NonHonestSignStatisticsCleanupResult
    {
        public int DeletedPortions { get; set; }
        public int DeletedBoxes { get; set; }
        public int DeletedPallets { get; set; }
    }

    public class UnclosedAggregationInfo
    {
        public int UnclosedPalletsCount { get; set; }
        public int UnclosedBoxesCount { get; set; }
    }

    public class OpenAggregationTreeDto
    {
        public AggregationPackingMode PackingMode { get; set; }
        /// <summary>
        /// Initialized to an empty list, so a tree with no pallets still has a non-null Pallets.
        /// </summary>
        public List<AggregationPalletDto> Pallets { get; set; } = new List<AggregationPalletDto>();
    }

    public class AggregationPalletDto
    {
        public int AggregationPalletId { get; set; }
        public string Tpic { get; set; }
        public bool IsClosed { get; set; }
        public DateTime DateTime { get; set; }
        public List<AggregationBoxDto> Boxes { get; set; } = new List<AggregationBoxDto>();
    }

    public class AggregationBoxDto
    {
        public int AggregationBoxId { get; set; }
        public string Tpic { get; set; }
        public bool IsClosed { get; set; }
        public DateTime DateTime { get; set; }
        public List<AggregationPortionDto> Portions { get; set; } = new List<AggregationPortionDto>();
    }

    /// <summary>
    /// Carries only the display fields of a portion; order code, production date and document
    /// states stay on the entity.
    /// </summary>
    public class AggregationPortionDto
    {
        public int AggregationPortionId { get; set; }
        public string Name { get; set; }
        public string Gtin { get; set; }
        public string Tp { get; set; }
        public decimal? GrossWeight { get; set; }
        public decimal? NetWeight { get; set; }
        public DateTime DateTime { get; set; }
    }
}
