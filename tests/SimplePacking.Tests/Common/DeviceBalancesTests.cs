/*
 * Exercises the device marking-code balance service from start to finish. It seeds a device, a
 * product name and three issue orders in different statuses, stores two remaining-codes snapshots
 * for the device, and adds watch settings and a watch error. It then reads the balance rows and
 * checks their order, remaining counts, statuses, watch flags, device and product names. After
 * clearing the error and switching one watch off through a lower-case device code, it reads the
 * rows again. It ends with a watch update that has no GTIN, which must fail.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.HonestSign.Models.IssueOrders;
using Xunit;

namespace SimplePacking.Tests.Common
{
    public class DeviceBalancesTests
    {
        /// <summary>
        /// Builds a snapshot for one device with a fixed capture time. Each tuple becomes one item
        /// with its GTIN and remaining count.
        /// </summary>
        private static DeviceCodesRemainingSnapshot Snapshot(string device, params (string gtin, int remaining)[] items) => new DeviceCodesRemainingSnapshot
        {
            DeviceCode = device, CapturedAt = new DateTime(2026, 12, 1),
            Items = items.Select(i => new DeviceCodesRemainingSnapshotItem { Gtin = i.gtin, Remaining = i.remaining }).ToList()
        };

        [Fact]
        public async Task BuildsRowsFromSnapshotsAndWatchesWithTheirStatuses()
        {
            using var host = new TestHost();
            using (var context = new HonestSignDataContext(host.ApplicationData))
            {
                var device = new Device { DeviceCode = "DEV1", Name = "Линия 1" };
                context.ProductDatas.Add(new ProductData { Gtin = "G4", Name = "Сыр" });
                // One order for each status kind on the same device, each for five codes of its
                // own GTIN. The open CREATED order, the closed order and the error order are what
                // give G1, G2 and G3 their expected statuses below.
                context.IssueOrders.AddRange(
                    new IssueOrder { Device = device, Status = new OrderStatus { ApiName = "CREATED" }, CreationDate = DateTime.Now, ProductDatas = { new ProductData { Gtin = "G1", Quantity = 5 } } },
                    new IssueOrder { Device = device, Status = new OrderStatus { ApiName = "CLOSED", IsClosed = true }, CreationDate = DateTime.Now, ProductDatas = { new ProductData { Gtin = "G2", Quantity = 5 } } },
                    new IssueOrder { Device = device, Status = new OrderStatus { ApiName = "ERROR", IsError = true }, CreationDate = DateTime.Now, ProductDatas = { new ProductData { Gtin = "G3", Quantity = 5 } } });
                context.SaveChanges();
            }

            var service = host.Get<IDeviceMarkingCodesBalanceService>();
            // The padded " DEV1 " snapshot includes G9, yet no G9 row and no second device show up
            // later, and G1 reads 8 from the next snapshot. So the code is trimmed to the same
            // device, and a later snapshot replaces its items rather than merging with them.
            Assert.True((await service.UpsertSnapshotsAsync(new[] { Snapshot(" DEV1 ", ("G1", 10), ("G2", 3), ("G3", 0), ("G9", 1)) }, default)).IsSuccess);
            // G4 is sent with -2 but its row shows 0, so negative remainders come out as zero.
            Assert.True((await service.UpsertSnapshotsAsync(new[] { Snapshot("DEV1", ("G1", 8), ("G2", 3), ("G3", 0), ("G4", -2)) }, default)).IsSuccess);
            Assert.True((await service.SaveWatchSettingsAsync(new DeviceGtinWatchUpdate { DeviceCode = "DEV1", Gtin = "G5", WatchEnabled = true, MinRemaining = -1 }, default)).IsSuccess);
            Assert.True((await service.SaveWatchSettingsAsync(new DeviceGtinWatchUpdate { DeviceCode = "DEV1", Gtin = "G1", WatchEnabled = true, MinRemaining = 4 }, default)).IsSuccess);
            // The stored error surfaces as the status "error:" followed by the message.
            await service.SetWatchErrorAsync("DEV1", "G5", "нет связи", default);

            var rows = (await service.GetBalancesAsync(default)).Value;
            // The row order is part of the assertion. G5 has a watch but no snapshot item, so its
            // remaining count is 0. G1 is "ordering" because of its open order, G2 is
            // "waiting_export" after its closed order, and G3 is "order_error". G4 has no order,
            // so its status is empty.
            Assert.Equal(
                new[] { ("G5", 0, "error:нет связи", true), ("G1", 8, "ordering", true), ("G2", 3, "waiting_export", false), ("G3", 0, "order_error", false), ("G4", 0, "", false) },
                rows.Select(r => (r.Gtin, r.Remaining, r.Status, r.WatchEnabled)));
            // rows[1] is G1, which takes the name of the seeded Device and the minimum of 4.
            // rows[4] is G4, whose name comes from the standalone ProductData with the same GTIN.
            Assert.Equal(("Линия 1", "Сыр", 4), (rows[1].DeviceName, rows[4].ProductName, rows[1].MinRemaining));
            // The list is sorted here because only the set of enabled watches is checked, not the
            // order the service returns them in.
            Assert.Equal(new[] { "G1", "G5" }, (await service.GetEnabledWatchSettingsAsync(default)).Select(w => w.Gtin).OrderBy(g => g));

            await service.ClearWatchErrorAsync("DEV1", "G5", default);
            // "dev1" updates the existing DEV1 watch on G1. The next read finds a single G1 row
            // with minimum 6 and watching off, so device codes match regardless of case and
            // disabling a watch still stores the new minimum.
            await service.SaveWatchSettingsAsync(new DeviceGtinWatchUpdate { DeviceCode = "dev1", Gtin = "G1", WatchEnabled = false, MinRemaining = 6 }, default);
            rows = (await service.GetBalancesAsync(default)).Value;
            Assert.Equal(("", 6, false), (rows.Single(r => r.Gtin == "G5").Status, rows.Single(r => r.Gtin == "G1").MinRemaining, rows.Single(r => r.Gtin == "G1").WatchEnabled));
            // An update that carries only a device code is rejected.
            Assert.True((await service.SaveWatchSettingsAsync(new DeviceGtinWatchUpdate { DeviceCode = "DEV1" }, default)).IsFailed);
        }
    }
}
