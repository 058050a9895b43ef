/*
 * Loads issue orders that have not errored and are either open or closed but not yet exported,
 * together with their device and products. It then groups them in memory by device code and GTIN.
 * Each group reports whether any of its orders is closed and when its newest order was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;

namespace SimplePacking.Model.Common.Services.HonestSign.DeviceBalances
{
    /// <summary>
    /// Issue orders still in flight, by device and GTIN: open orders, and closed ones whose codes
    /// have not been exported to the device yet. Errored orders are left out.
    /// </summary>
    internal static class InFlightIssueOrderAggregator
    {
        internal sealed class InFlightIssueOrderAggregate
        {
            public string DeviceCode { get; set; }
            public string Gtin { get; set; }
            public bool HasClosedUnsynced { get; set; }
            public DateTime LatestCreation { get; set; }
        }

        public static async Task<IReadOnlyList<InFlightIssueOrderAggregate>> LoadAsync(HonestSignDataContext dataContext, CancellationToken cancellationToken)
        {
            // The status and export filter runs in SQL on the owned Status columns; the rows are
            // read without tracking because nothing is saved.
            var orders = await dataContext.IssueOrders
                .AsNoTracking()
                .Include(o => o.Device)
                .Include(o => o.ProductDatas)
                .Where(o => !o.Status.IsError && (!o.Status.IsClosed || !o.IsExported))
                .ToListAsync(cancellationToken);

            // Orders without a device code and products without a GTIN are dropped, and an order
            // with two GTINs falls into two groups. For example, open order 1 and closed,
            // unexported order 2 for device A and GTIN G make one group with HasClosedUnsynced
            // true and the later CreationDate.
            return orders
                .Where(o => !string.IsNullOrWhiteSpace(o.Device?.DeviceCode))
                .SelectMany(o => o.ProductDatas.Where(p => !string.IsNullOrWhiteSpace(p.Gtin)).Select(p => (Order: o, p.Gtin)))
                .GroupBy(x => (x.Order.Device.DeviceCode, x.Gtin))
                .Select(g => new InFlightIssueOrderAggregate
                {
                    DeviceCode = g.Key.DeviceCode,
                    Gtin = g.Key.Gtin,
                    HasClosedUnsynced = g.Any(x => x.Order.Status.IsClosed),
                    LatestCreation = g.Max(x => x.Order.CreationDate)
                })
                .ToList();
        }
    }
}
