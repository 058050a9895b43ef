/*
 * Holds the VSD data shapes, a filter keyed by a production-date range, a cache of VSD lists per
 * filter, and helpers that build filters and pick documents by GTIN and date. The filter's value
 * equality is what lets the cache find a stored list again from a newly built filter. The cache's
 * unavailable flag changes only when a caller calls MarkVetisUnavailable or MarkVetisAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using SimplePacking.Model.Common.Services.Vetis.Models;

namespace SimplePacking.Model.Common.Services.Vetis.Models
{
    public enum VetDatePrecision
    {
        Unknown,
        Year,
        Month,
        Day
    }

    /// <summary>
    /// A veterinary document (VSD) received by this enterprise.
    /// </summary>
    public class VetDocumentInfo
    {
        public string Uuid { get; set; }
        public string ProductName { get; set; }
        public string Gtin { get; set; }
        public DateTime? ProductionDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public VetDatePrecision ExpiryDatePrecision { get; set; }
    }

    public class VetDocumentList
    {
        public IReadOnlyList<VetDocumentInfo> Documents { get; set; } = new List<VetDocumentInfo>();
    }

    /// <summary>
    /// A request for received VSDs whose production date lies in [From, To]; equal by value.
    /// </summary>
    public sealed class VetDocumentListFilter : IEquatable<VetDocumentListFilter>
    {
        public VetDocumentListFilter(DateTime productionDateFrom, DateTime productionDateTo)
        {
            // Dates are cut to midnight, so filters built from different times on the same days
            // compare equal and hash alike.
            ProductionDateFrom = productionDateFrom.Date;
            ProductionDateTo = productionDateTo.Date;
        }

        public DateTime ProductionDateFrom { get; }
        public DateTime ProductionDateTo { get; }

        public bool Equals(VetDocumentListFilter other)
            => other != null && ProductionDateFrom == other.ProductionDateFrom && ProductionDateTo == other.ProductionDateTo;

        public override bool Equals(object obj) => Equals(obj as VetDocumentListFilter);

        /// <summary>
        /// Combines both day dates, so filters that Equals treats as equal also give equal hashes.
        /// </summary>
        public override int GetHashCode() => ProductionDateFrom.GetHashCode() * 397 ^ ProductionDateTo.GetHashCode();
    }

    public class VetisSettings
    {
        public bool UseSandbox { get; set; }
    }
}

namespace SimplePacking.Model.Common.Services.Vetis
{
    /// <summary>
    /// The Vetis (Mercury) service of veterinary documents.
    /// </summary>
    public interface IVetisService
    {
        Task<Result<VetDocumentList>> GetVetDocumentListAsync(VetDocumentListFilter filter, CancellationToken cancellationToken);
    }

    public interface IVetDocumentListCache
    {
        bool IsVetisUnavailable { get; }
        bool TryGet(VetDocumentListFilter filter, out IReadOnlyList<VetDocumentInfo> documents);
        void Store(VetDocumentListFilter filter, IReadOnlyList<VetDocumentInfo> documents);
        void MarkVetisUnavailable();
        void MarkVetisAvailable();
    }

    internal class VetDocumentListCache : IVetDocumentListCache
    {
        /// <summary>
        /// Entries are added or replaced by Store and never removed here. The lock on this
        /// dictionary serialises TryGet and Store across threads.
        /// </summary>
        private readonly Dictionary<VetDocumentListFilter, IReadOnlyList<VetDocumentInfo>> _lists = new Dictionary<VetDocumentListFilter, IReadOnlyList<VetDocumentInfo>>();

        /// <summary>
        /// Read and written outside the lock; it changes only through the two Mark methods.
        /// </summary>
        public bool IsVetisUnavailable { get; private set; }

        public bool TryGet(VetDocumentListFilter filter, out IReadOnlyList<VetDocumentInfo> documents)
        {
            lock (_lists)
                return _lists.TryGetValue(filter, out documents);
        }

        /// <summary>
        /// A second Store for an equal filter replaces the earlier list.
        /// </summary>
        public void Store(VetDocumentListFilter filter, IReadOnlyList<VetDocumentInfo> documents)
        {
            lock (_lists)
                _lists[filter] = documents;
        }

        public void MarkVetisUnavailable() => IsVetisUnavailable = true;
        public void MarkVetisAvailable() => IsVetisUnavailable = false;
    }

    public static class VetDocumentQuery
    {
        /// <summary>
        /// False for a blank GTIN or an unset date.
        /// </summary>
        public static bool TryBuildKey(string gtin, DateTime productionDate, out string key)
        {
            // Year 1 stands for an unset DateTime. A valid key is the trimmed GTIN, a bar, and the
            // date written as yyyy-MM-dd.
            key = string.IsNullOrWhiteSpace(gtin) || productionDate.Year <= 1 ? null : gtin.Trim() + "|" + productionDate.ToString("yyyy-MM-dd");
            return key != null;
        }

        /// <summary>
        /// VSDs made on the production date itself.
        /// </summary>
        public static VetDocumentListFilter BuildMatchWindowFilter(DateTime productionDate) => BuildWindowFilter(productionDate, 0);

        /// <summary>
        /// Covers the given number of days on each side of the date. Example: 2 days gives a
        /// five-day range, and 0 gives the single day.
        /// </summary>
        public static VetDocumentListFilter BuildWindowFilter(DateTime productionDate, int days)
            => new VetDocumentListFilter(productionDate.Date.AddDays(-days), productionDate.Date.AddDays(days));

        /// <summary>
        /// Documents with no production date never match.
        /// </summary>
        public static IReadOnlyList<VetDocumentInfo> FindExactMatches(IReadOnlyList<VetDocumentInfo> documents, string gtin, DateTime productionDate)
            => FindByGtin(documents, gtin).Where(d => d.ProductionDate?.Date == productionDate.Date).ToList();

        /// <summary>
        /// GTINs are compared exactly, with no trimming or padding, unlike TryBuildKey. A null list
        /// and null entries are skipped.
        /// </summary>
        public static IReadOnlyList<VetDocumentInfo> FindByGtin(IReadOnlyList<VetDocumentInfo> documents, string gtin)
            => (documents ?? new List<VetDocumentInfo>()).Where(d => d != null && d.Gtin == gtin).ToList();
    }
}
