/*
 * Declares the service contract for per-device, per-GTIN marking-code balances and the shapes it
 * passes around. These are the snapshots a device reports (DeviceCodesRemainingSnapshot with its
 * items), the rows stored through HonestSignDataContext (DeviceGtinBalanceSnapshot and
 * DeviceGtinWatchSettings), the watch update sent in, and the combined row returned by
 * GetBalancesAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;

namespace SimplePacking.Model.Common.Services.HonestSign.DeviceBalances
{
    public interface IDeviceMarkingCodesBalanceService
    {
        /// <summary>
        /// Failures come back as a failed Result rather than as exceptions, as with the upsert and
        /// watch-settings save.
        /// </summary>
        Task<Result<List<DeviceMarkingCodesBalanceRow>>> GetBalancesAsync(CancellationToken cancellationToken);
        Task<Result> UpsertSnapshotsAsync(IReadOnlyList<DeviceCodesRemainingSnapshot> snapshots, CancellationToken cancellationToken);
        Task<Result> SaveWatchSettingsAsync(DeviceGtinWatchUpdate update, CancellationToken cancellationToken);
        /// <summary>
        /// This method and the two watch-error methods return no Result, so their failures can only
        /// surface as exceptions.
        /// </summary>
        Task<IReadOnlyList<DeviceGtinWatchSettings>> GetEnabledWatchSettingsAsync(CancellationToken cancellationToken);
        Task SetWatchErrorAsync(string deviceCode, string gtin, string? error, CancellationToken cancellationToken);
        Task ClearWatchErrorAsync(string deviceCode, string gtin, CancellationToken cancellationToken);
    }

    public class DeviceMarkingCodesBalanceRow
    {
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public string Gtin { get; set; }
        public string? ProductName { get; set; }
        public int Remaining { get; set; }
        public int ExpiringSoon { get; set; }
        public bool WatchEnabled { get; set; }
        public int MinRemaining { get; set; }
        public DateTime? CapturedAt { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Codes a device reported as remaining, per GTIN, at one moment.
    /// </summary>
    public class DeviceCodesRemainingSnapshot
    {
        public string DeviceCode { get; set; }
        public DateTime CapturedAt { get; set; }
        /// <summary>
        /// Items has no initializer, so it is null until a caller sets it.
        /// </summary>
        public List<DeviceCodesRemainingSnapshotItem> Items { get; set; }
    }

    public class DeviceCodesRemainingSnapshotItem
    {
        public string Gtin { get; set; }
        public string ProductName { get; set; }
        public int Remaining { get; set; }
        public int ExpiringSoon { get; set; }
    }

    public class DeviceGtinWatchUpdate
    {
        public string DeviceCode { get; set; }
        public string Gtin { get; set; }
        public bool WatchEnabled { get; set; }
        public int MinRemaining { get; set; }
    }

    public class DeviceGtinWatchSettings
    {
        /// <summary>
        /// Id is the primary key by EF Core naming convention; device code and GTIN are plain
        /// columns, and the context declares no index on them.
        /// </summary>
        public int Id { get; set; }
        public string DeviceCode { get; set; }
        public string Gtin { get; set; }
        public bool WatchEnabled { get; set; }
        public int MinRemaining { get; set; }
        public string? LastError { get; set; }
        public DateTime? LastErrorAt { get; set; }
    }

    public class DeviceGtinBalanceSnapshot
    {
        /// <summary>
        /// Id is the key by convention; the device name and product name are copied into each row
        /// next to the counts.
        /// </summary>
        public int Id { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public string Gtin { get; set; }
        public string? ProductName { get; set; }
        public int Remaining { get; set; }
        public int ExpiringSoon { get; set; }
        public DateTime CapturedAt { get; set; }
    }
}
