/*
 * Stores marking-code balance snapshots and watch settings per device and GTIN in the database. It
 * merges them with the state of issue orders to build the rows that are shown.
 * UpsertSnapshotsAsync makes a device's stored rows match its latest reported items, and
 * SaveWatchSettingsAsync and the error methods maintain the watch rows. GetBalancesAsync joins
 * snapshots, watches and order statuses on a case-insensitive device+GTIN key, with status text
 * chosen by BuildStatus and LoadInFlightStatusesAsync. Each public method opens and disposes its
 * own HonestSignDataContext, so calls share no tracked entities.
 */
using FluentResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace SimplePacking.Model.Common.Services.HonestSign.DeviceBalances
{
    /// <summary>
    /// DB-backed device+GTIN marking code balance snapshots and monitor settings.
    /// </summary>
    internal sealed class DeviceMarkingCodesBalanceService : IDeviceMarkingCodesBalanceService
    {
        /// <summary>
        /// Values written to a row's Status. StatusRank orders the first three for priority, and
        /// StatusErrorPrefix is put in front of a watch's stored LastError.
        /// </summary>
        public const string StatusOrdering = "ordering";
        public const string StatusWaitingExport = "waiting_export";
        public const string StatusOrderError = "order_error";
        public const string StatusErrorPrefix = "error:";

        private readonly ApplicationData.IApplicationData _applicationData;
        private readonly ILogger<DeviceMarkingCodesBalanceService> _logger;

        public DeviceMarkingCodesBalanceService(ApplicationData.IApplicationData applicationData,
            ILogger<DeviceMarkingCodesBalanceService> logger)
        {
            _applicationData = applicationData;
            _logger = logger;
        }

        /// <summary>
        /// Every snapshot gives a row, and enabled watches with no snapshot add a row of their own.
        /// Any exception is logged and returned as a failed Result that carries its message.
        /// </summary>
        public async Task<Result<List<DeviceMarkingCodesBalanceRow>>> GetBalancesAsync(
            CancellationToken cancellationToken)
        {
            try
            {
                using var dataContext = new HonestSignDataContext(_applicationData);
                var snapshots = await dataContext.DeviceGtinBalanceSnapshots.AsNoTracking().ToListAsync(cancellationToken);
                var watches = await dataContext.DeviceGtinWatchSettings.AsNoTracking().ToListAsync(cancellationToken);

                // Watch rows that differ only by letter case in device code or GTIN collapse to
                // the last one, so ToDictionary never meets a duplicate key.
                var watchByKey = watches
                    .GroupBy(w => WatchKey(w.DeviceCode, w.Gtin), StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.Last(), StringComparer.OrdinalIgnoreCase);
                // Keyed with the same WatchKey format and case-insensitive comparer, so lookups
                // below match snapshots and watches regardless of letter case.
                var inFlightStatuses = await LoadInFlightStatusesAsync(dataContext, cancellationToken);

                var rows = new Dictionary<string, DeviceMarkingCodesBalanceRow>(StringComparer.OrdinalIgnoreCase);
                foreach (var snapshot in snapshots)
                {
                    var key = WatchKey(snapshot.DeviceCode, snapshot.Gtin);
                    watchByKey.TryGetValue(key, out var watch);
                    inFlightStatuses.TryGetValue(key, out var inFlightStatus);
                    // Indexer assignment rather than Add: snapshots whose keys differ only by case
                    // overwrite each other, and the last one wins.
                    rows[key] = CreateRow(snapshot, watch, inFlightStatus);
                }

                // Only enabled watches create rows without a snapshot, so a disabled watch with no
                // snapshot produces no row. Such rows get Remaining 0 and no CapturedAt.
                foreach (var watch in watchByKey.Values.Where(w => w.WatchEnabled))
                {
                    var key = WatchKey(watch.DeviceCode, watch.Gtin);
                    // A snapshot row already holds this watch's settings, so it is not replaced.
                    if (rows.ContainsKey(key)) continue;
                    inFlightStatuses.TryGetValue(key, out var inFlightStatus);
                    rows[key] = CreateRow(null, watch, inFlightStatus, watch.DeviceCode, watch.Gtin);
                }

                // A row survives if it has stock, an enabled watch or a capture time. It is then
                // sorted by device name (culture-aware), then device code, then GTIN (ordinal).
                return Result.Ok(rows.Values
                    .Where(row => row.Remaining > 0 || row.WatchEnabled || row.CapturedAt.HasValue)
                    .OrderBy(row => row.DeviceName, StringComparer.CurrentCultureIgnoreCase)
                    .ThenBy(row => row.DeviceCode, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(row => row.Gtin, StringComparer.Ordinal)
                    .ToList());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Couldn't build device marking codes balance");
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// A null or empty list returns Ok without opening the database. All changes go out in the
        /// single SaveChangesAsync at the end, so an exception before it persists nothing.
        /// </summary>
        public async Task<Result> UpsertSnapshotsAsync(IReadOnlyList<DeviceCodesRemainingSnapshot> snapshots,
            CancellationToken cancellationToken)
        {
            if (snapshots == null || snapshots.Count == 0)
            {
                return Result.Ok();
            }

            try
            {
                using var dataContext = new HonestSignDataContext(_applicationData);
                // Several device rows can share a code. Max picks one name per code, so the
                // dictionary gets one entry per code.
                var devices = await dataContext.Devices
                    .AsNoTracking()
                    .Where(d => d.DeviceCode != null)
                    .GroupBy(d => d.DeviceCode)
                    .Select(g => new { DeviceCode = g.Key, Name = g.Max(x => x.Name) })
                    .ToListAsync(cancellationToken);
                var deviceNameByCode = devices.ToDictionary(
                    x => x.DeviceCode,
                    x => x.Name,
                    StringComparer.OrdinalIgnoreCase);

                var products = await dataContext.ProductDatas
                    .AsNoTracking()
                    .Where(p => p.Gtin != null)
                    .GroupBy(p => p.Gtin)
                    .Select(g => new { Gtin = g.Key, Name = g.Max(x => x.Name) })
                    .ToListAsync(cancellationToken);
                var productNameByGtin = products.ToDictionary(
                    x => x.Gtin,
                    x => x.Name,
                    StringComparer.OrdinalIgnoreCase);

                foreach (var snapshot in snapshots)
                {
                    // Null snapshots and snapshots with a blank device code are skipped entirely,
                    // and their stored rows are left untouched.
                    if (snapshot == null || string.IsNullOrWhiteSpace(snapshot.DeviceCode)) continue;

                    var deviceCode = snapshot.DeviceCode.Trim();
                    deviceNameByCode.TryGetValue(deviceCode, out var deviceName);
                    // With no known device name, the trimmed code is used as the display name.
                    if (string.IsNullOrWhiteSpace(deviceName)) deviceName = deviceCode;

                    var items = snapshot.Items ?? new List<DeviceCodesRemainingSnapshotItem>();
                    // Collects every GTIN reported for this device. Stored rows for the device
                    // whose GTIN is not in this set are deleted below. For example, if A and B are
                    // stored and only A is reported, B is removed; a snapshot with no items
                    // removes all of the device's rows.
                    var observedGtins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    foreach (var item in items)
                    {
                        if (item == null || string.IsNullOrWhiteSpace(item.Gtin)) continue;

                        var gtin = item.Gtin.Trim();
                        observedGtins.Add(gtin);

                        var productName = item.ProductName;
                        if (string.IsNullOrWhiteSpace(productName))
                        {
                            // The name sent with the item wins; otherwise it is looked up by GTIN
                            // and may stay null.
                            productNameByGtin.TryGetValue(gtin, out productName);
                        }

                        // Queries the database for the trimmed code and GTIN; matching rows become
                        // tracked, so the edits below are saved.
                        var existing = await dataContext.DeviceGtinBalanceSnapshots.FirstOrDefaultAsync(
                            s => s.DeviceCode == deviceCode && s.Gtin == gtin, cancellationToken);

                        if (existing == null)
                        {
                            dataContext.DeviceGtinBalanceSnapshots.Add(new DeviceGtinBalanceSnapshot
                            {
                                DeviceCode = deviceCode,
                                DeviceName = deviceName,
                                Gtin = gtin,
                                ProductName = productName,
                                Remaining = Math.Max(0, item.Remaining),
                                ExpiringSoon = Math.Max(0, item.ExpiringSoon),
                                CapturedAt = snapshot.CapturedAt
                            });
                        }
                        else
                        {
                            existing.DeviceName = deviceName;
                            // A missing product name keeps the stored one instead of blanking it.
                            existing.ProductName = productName ?? existing.ProductName;
                            // Negative counts from the device are stored as 0.
                            existing.Remaining = Math.Max(0, item.Remaining);
                            existing.ExpiringSoon = Math.Max(0, item.ExpiringSoon);
                            existing.CapturedAt = snapshot.CapturedAt;
                        }
                    }

                    // Rows added earlier in this loop are not saved yet, so this query does not
                    // return them and they cannot be removed here.
                    var existingForDevice = await dataContext.DeviceGtinBalanceSnapshots.AsQueryable()
                        .Where(s => s.DeviceCode == deviceCode)
                        .ToListAsync(cancellationToken);
                    foreach (var row in existingForDevice)
                    {
                        // The set compares case-insensitively, so a stored GTIN that differs from
                        // a reported one only by letter case is kept.
                        if (!observedGtins.Contains(row.Gtin))
                        {
                            dataContext.DeviceGtinBalanceSnapshots.Remove(row);
                        }
                    }
                }

                await dataContext.SaveChangesAsync(cancellationToken);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Couldn't upsert device marking codes remaining snapshots");
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Fails with a message before touching the database when the update or either key is
        /// missing or blank. Keys are trimmed before lookup and storage.
        /// </summary>
        public async Task<Result> SaveWatchSettingsAsync(DeviceGtinWatchUpdate update,
            CancellationToken cancellationToken)
        {
            if (update == null || string.IsNullOrWhiteSpace(update.DeviceCode) || string.IsNullOrWhiteSpace(update.Gtin))
            {
                return Result.Fail("Device and GTIN are required");
            }

            try
            {
                using var dataContext = new HonestSignDataContext(_applicationData);
                var deviceCode = update.DeviceCode.Trim();
                var gtin = update.Gtin.Trim();

                var existing = await dataContext.DeviceGtinWatchSettings.FirstOrDefaultAsync(
                    w => w.DeviceCode == deviceCode && w.Gtin == gtin, cancellationToken);

                // A negative minimum is stored as 0.
                var minRemaining = Math.Max(0, update.MinRemaining);
                if (existing == null)
                {
                    dataContext.DeviceGtinWatchSettings.Add(new DeviceGtinWatchSettings
                    {
                        DeviceCode = deviceCode,
                        Gtin = gtin,
                        WatchEnabled = update.WatchEnabled,
                        MinRemaining = minRemaining
                    });
                }
                else
                {
                    existing.WatchEnabled = update.WatchEnabled;
                    existing.MinRemaining = minRemaining;
                    // Disabling a watch clears its recorded error, so BuildStatus stops showing
                    // the error prefix for it. Re-enabling keeps any error that is still stored.
                    if (!update.WatchEnabled)
                    {
                        existing.LastError = null;
                        existing.LastErrorAt = null;
                    }
                }

                await dataContext.SaveChangesAsync(cancellationToken);
                return Result.Ok();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Couldn't save device GTIN watch settings");
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the Result-returning methods, this one has no try/catch, so database exceptions
        /// reach the caller; the same holds for SetWatchErrorAsync and ClearWatchErrorAsync.
        /// </summary>
        public async Task<IReadOnlyList<DeviceGtinWatchSettings>> GetEnabledWatchSettingsAsync(
            CancellationToken cancellationToken)
        {
            using var dataContext = new HonestSignDataContext(_applicationData);
            return await dataContext.DeviceGtinWatchSettings
                .AsNoTracking()
                .Where(w => w.WatchEnabled)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Does nothing when no watch matches. The error text is truncated before storing, and the
        /// time is stamped in local time.
        /// </summary>
        public async Task SetWatchErrorAsync(string deviceCode, string gtin, string? error,
            CancellationToken cancellationToken)
        {
            using var dataContext = new HonestSignDataContext(_applicationData);
            var existing = await FindWatchAsync(dataContext, deviceCode, gtin, cancellationToken);
            if (existing == null) return;

            // Passing a null error stores null, yet still stamps LastErrorAt.
            existing.LastError = Truncate(error);
            existing.LastErrorAt = DateTime.Now;
            await dataContext.SaveChangesAsync(cancellationToken);
        }

        public async Task ClearWatchErrorAsync(string deviceCode, string gtin, CancellationToken cancellationToken)
        {
            using var dataContext = new HonestSignDataContext(_applicationData);
            var existing = await FindWatchAsync(dataContext, deviceCode, gtin, cancellationToken);
            if (existing == null) return;

            existing.LastError = null;
            existing.LastErrorAt = null;
            await dataContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Blank keys return null without a query. Keys are not trimmed here, so callers must pass
        /// them in the stored, trimmed form.
        /// </summary>
        private static async Task<DeviceGtinWatchSettings?> FindWatchAsync(HonestSignDataContext dataContext,
            string deviceCode, string gtin, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(deviceCode) || string.IsNullOrWhiteSpace(gtin)) return null;
            return await dataContext.DeviceGtinWatchSettings.FirstOrDefaultAsync(
                w => w.DeviceCode == deviceCode && w.Gtin == gtin, cancellationToken);
        }

        /// <summary>
        /// Snapshot values take precedence. The deviceCode and gtin arguments only matter when
        /// there is no snapshot, as for watch-only rows, which also get no product name.
        /// </summary>
        private static DeviceMarkingCodesBalanceRow CreateRow(DeviceGtinBalanceSnapshot? snapshot,
            DeviceGtinWatchSettings? watch, string? inFlightStatus,
            string? deviceCode = null, string? gtin = null)
        {
            var status = BuildStatus(watch, inFlightStatus);
            return new DeviceMarkingCodesBalanceRow
            {
                DeviceCode = snapshot?.DeviceCode ?? deviceCode ?? string.Empty,
                DeviceName = snapshot?.DeviceName ?? snapshot?.DeviceCode ?? deviceCode ?? string.Empty,
                Gtin = snapshot?.Gtin ?? gtin ?? string.Empty,
                ProductName = snapshot?.ProductName,
                Remaining = snapshot?.Remaining ?? 0,
                ExpiringSoon = snapshot?.ExpiringSoon ?? 0,
                WatchEnabled = watch?.WatchEnabled ?? false,
                MinRemaining = watch?.MinRemaining ?? 0,
                CapturedAt = snapshot?.CapturedAt,
                Status = status
            };
        }

        /// <summary>
        /// A stored watch error outranks any order status. For example, LastError "timeout" yields
        /// "error:timeout"; without an error, the in-flight status or an empty string is returned.
        /// </summary>
        private static string BuildStatus(DeviceGtinWatchSettings? watch, string? inFlightStatus)
        {
            if (watch != null && !string.IsNullOrWhiteSpace(watch.LastError))
            {
                return StatusErrorPrefix + watch.LastError;
            }

            return inFlightStatus ?? string.Empty;
        }

        /// <summary>
        /// Builds the order status per key in two passes. Live order aggregates give ordering or
        /// waiting_export, keeping the higher-priority one. Then failed orders set order_error for
        /// keys whose products still lack codes, unless a newer live order exists for the same key.
        /// </summary>
        private static async Task<Dictionary<string, string>> LoadInFlightStatusesAsync(
            HonestSignDataContext dataContext, CancellationToken cancellationToken)
        {
            var errorStatus = Models.OrderStatuses.Instance.ErrorStatus.ApiName;
            var aggregates = await InFlightIssueOrderAggregator.LoadAsync(dataContext, cancellationToken);
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var latestLiveCreationByKey = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

            foreach (var aggregate in aggregates)
            {
                // Aggregates with closed but unsynced orders show waiting_export; all others show
                // ordering.
                var status = aggregate.HasClosedUnsynced
                    ? StatusWaitingExport
                    : StatusOrdering;
                var key = WatchKey(aggregate.DeviceCode, aggregate.Gtin);
                // When several aggregates share a key, the lower rank wins, so waiting_export (1)
                // replaces ordering (2) but never the reverse.
                if (!result.TryGetValue(key, out var existing)
                    || StatusRank(status) < StatusRank(existing))
                {
                    result[key] = status;
                }

                // Remembers the newest creation time of any live aggregate per key; the error pass
                // uses it to hide older failures.
                if (!latestLiveCreationByKey.TryGetValue(key, out var latestCreation)
                    || aggregate.LatestCreation > latestCreation)
                {
                    latestLiveCreationByKey[key] = aggregate.LatestCreation;
                }
            }

            // Loads error-status orders with their device and products, which the loop below needs
            // for the key and the code counts.
            var orders = await dataContext.IssueOrders
                .AsNoTracking()
                .Include(o => o.Device)
                .Include(o => o.ProductDatas)
                .Where(o => o.Status.ApiName == errorStatus)
                .ToListAsync(cancellationToken);

            // Only products with a GTIN can form a key, so only their ids are counted. Distinct
            // keeps each id once across orders.
            var productIds = orders
                .Where(o => o.ProductDatas != null)
                .SelectMany(o => o.ProductDatas)
                .Where(p => !string.IsNullOrWhiteSpace(p.Gtin))
                .Select(p => p.ProductDataId)
                .Distinct()
                .ToList();
            var receivedCodesByProductId = await LoadReceivedCodesCountAsync(dataContext, productIds, cancellationToken);

            foreach (var order in orders)
            {
                // Repeats the status check in memory using the loaded status's IsError flag.
                if (order.Status == null || !order.Status.IsError)
                    continue;

                var deviceCode = order.Device?.DeviceCode;
                if (string.IsNullOrWhiteSpace(deviceCode) || order.ProductDatas == null)
                    continue;

                foreach (var product in order.ProductDatas)
                {
                    // A product whose ordered quantity is fully covered by received codes does not
                    // produce an error status.
                    if (string.IsNullOrWhiteSpace(product.Gtin) || !HasMissingCodes(product, receivedCodesByProductId))
                        continue;

                    var key = WatchKey(deviceCode, product.Gtin);
                    // For example, a failed order created at 10:00 with a live aggregate whose
                    // latest creation is 11:00 is skipped. If the live aggregate dates from 09:00,
                    // order_error is set.
                    if (latestLiveCreationByKey.TryGetValue(key, out var latestLiveCreation)
                        && latestLiveCreation > order.CreationDate)
                    {
                        continue;
                    }

                    // Overwrites unconditionally, so order_error replaces ordering or
                    // waiting_export, which matches its rank 0.
                    result[key] = StatusOrderError;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts stored codes per product id, querying 1000 ids at a time to keep each Contains
        /// list bounded. For example, 2500 ids run three queries of 1000, 1000 and 500. Ids with no
        /// codes get no entry.
        /// </summary>
        private static async Task<Dictionary<int, int>> LoadReceivedCodesCountAsync(HonestSignDataContext dataContext,
            List<int> productDataIds, CancellationToken cancellationToken)
        {
            var result = new Dictionary<int, int>();
            if (productDataIds == null || productDataIds.Count == 0)
            {
                return result;
            }

            for (var i = 0; i < productDataIds.Count; i += 1000)
            {
                var chunk = productDataIds.Skip(i).Take(1000).ToList();
                var counts = await dataContext.Codes
                    .AsNoTracking()
                    .Where(code => chunk.Contains(code.ProductDataId))
                    .GroupBy(code => code.ProductDataId)
                    .Select(group => new { ProductDataId = group.Key, Received = group.Count() })
                    .ToListAsync(cancellationToken);

                foreach (var count in counts)
                {
                    result[count.ProductDataId] = count.Received;
                }
            }

            return result;
        }

        /// <summary>
        /// A product lacks codes when its quantity exceeds the received count, and an absent count
        /// means 0. For example, quantity 100 with 60 received is true, and with 100 received it is
        /// false.
        /// </summary>
        private static bool HasMissingCodes(Models.IssueOrders.ProductData product,
            Dictionary<int, int> receivedCodesByProductId)
        {
            if (product == null)
            {
                return false;
            }

            var received = receivedCodesByProductId.TryGetValue(product.ProductDataId, out var count)
                ? count
                : 0;
            return product.Quantity - received > 0;
        }

        /// <summary>
        /// Lower means higher priority: order_error 0, waiting_export 1, and anything else,
        /// including ordering, 2.
        /// </summary>
        private static int StatusRank(string status)
        {
            if (string.Equals(status, StatusOrderError, StringComparison.Ordinal)) return 0;
            if (string.Equals(status, StatusWaitingExport, StringComparison.Ordinal)) return 1;
            return 2;
        }

        /// <summary>
        /// The newline keeps the two parts apart in the joined key, and nulls become empty strings.
        /// For example, "D1" and "G1" give "D1\nG1".
        /// </summary>
        private static string WatchKey(string deviceCode, string gtin)
        {
            return (deviceCode ?? string.Empty) + "\n" + (gtin ?? string.Empty);
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Longer text is cut to 2000 characters plus an
        /// ellipsis, so stored errors are at most 2001 characters.
        /// </summary>
        private static string? Truncate(string? text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return text.Length > 2000 ? text.Substring(0, 2000) + "…" : text;
        }
    }
}
