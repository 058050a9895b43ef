/*
 * Reads and writes marking codes in the Honest Sign database, and the per-GTIN last-printed
 * pointer in the statistics database. Most methods open and dispose their own context per call.
 * UpdateLastPrintedMcCodeToPrevForGtinAsync instead changes the caller's statistics context and
 * leaves saving to the caller, while reading codes through a context of its own. Codes are matched
 * by exact Value throughout.
 */
using System;
using System.Collections.Generic;
using FluentResults;
using SimplePacking.Model.Common.Services.HonestSign.Models.IssueOrders;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.Models;

namespace SimplePacking.Model.Common.Services.HonestSign
{
    internal class MarkingCodesService : IMarkingCodesService
    {
        private readonly IApplicationData _applicationData;

        public MarkingCodesService(IApplicationData applicationData)
        {
            _applicationData = applicationData;
        }

        /// <summary>
        /// FirstOrDefault over int? gives null both when no code matches and when the matching code
        /// has no bulk order.
        /// </summary>
        public async Task<int?> TryGetBulkIssueOrderIdByCodeAsync(string code, CancellationToken cancellationToken)
        {
            using var dataContext = new HonestSignDataContext(_applicationData);
            return await dataContext.Codes.AsNoTracking()
                .Where(c => c.Value == code)
                .Select(c => c.BulkIssueOrderId)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task UpdateProductionDateForCodeIfEmptyAsync(string code, DateTime productionDate, CancellationToken cancellationToken)
        {
            using var dataContext = new HonestSignDataContext(_applicationData);
            // Only a code whose ProductionDate is still null is loaded. An existing date is
            // therefore never overwritten, and a repeat call does nothing.
            var stored = await dataContext.Codes.FirstOrDefaultAsync(c => c.Value == code && c.ProductionDate == null, cancellationToken);
            if (stored == null)
                return;

            stored.ProductionDate = productionDate;
            await dataContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// The GTIN is the one the code carries after its "01" application identifier.
        /// </summary>
        public async Task UpdateLastPrintedMcCodeForGtinAsync(string code, CancellationToken cancellationToken)
        {
            // A code from which no GTIN can be read leaves every pointer untouched.
            var gtin = ProductGroupResolver.GtinOfCode(code);
            if (gtin == null)
                return;

            using var dataContext = new StatisticsDataContext(_applicationData);
            // Gtin is the table key, so there is at most one pointer per GTIN: the first print
            // adds it and later prints overwrite its code.
            var pointer = await dataContext.LastPrintedMarkingCodes.FirstOrDefaultAsync(p => p.Gtin == gtin, cancellationToken);
            if (pointer == null)
                dataContext.LastPrintedMarkingCodes.Add(new LastPrintedMarkingCode { Gtin = gtin, Code = code });
            else
                pointer.Code = code;
            await dataContext.SaveChangesAsync(cancellationToken);
        }

        public async Task UpdateLastPrintedMcCodeToPrevForGtinAsync(StatisticsDataContext dataContext, string gtin, CancellationToken cancellationToken)
        {
            var pointer = await dataContext.LastPrintedMarkingCodes.FirstOrDefaultAsync(p => p.Gtin == gtin, cancellationToken);
            if (pointer == null)
                return;

            // The code before the pointer in the store's order; none left clears the pointer.
            using var honestSignDataContext = new HonestSignDataContext(_applicationData);
            // If the pointer's code is no longer in the Honest Sign store, there is no position to
            // step back from, and the pointer is removed.
            var currentId = await honestSignDataContext.Codes.Where(c => c.Value == pointer.Code).Select(c => (int?)c.CodeId).FirstOrDefaultAsync(cancellationToken);
            // This takes the nearest code of the same GTIN with a smaller CodeId. For example,
            // with ids 10, 12 and 15 and the pointer at 15, it moves to 12; from 10 it is removed.
            var previous = currentId == null ? null : await honestSignDataContext.Codes.AsNoTracking()
                .Where(c => c.Gtin == gtin && c.CodeId < currentId)
                .OrderByDescending(c => c.CodeId)
                .Select(c => c.Value)
                .FirstOrDefaultAsync(cancellationToken);
            if (previous == null)
                dataContext.LastPrintedMarkingCodes.Remove(pointer);
            else
                pointer.Code = previous;
        }
    
        public async Task<IReadOnlyCollection<int>> GetDistinctBulkIssueOrderIdsByCodesAsync(IEnumerable<string> codes, CancellationToken cancellationToken)
        {
            var wanted = codes.ToList();
            using var dataContext = new HonestSignDataContext(_applicationData);
            // Contains on the materialised list becomes SQL IN. Codes without a bulk order are
            // skipped, and Distinct makes each order id appear once.
            return await dataContext.Codes.AsNoTracking()
                .Where(c => wanted.Contains(c.Value) && c.BulkIssueOrderId != null)
                .Select(c => c.BulkIssueOrderId.Value)
                .Distinct()
                .ToListAsync(cancellationToken);
        }

        public async Task DeleteExpiredCodesAsync(CancellationToken cancellationToken)
        {
            using var dataContext = new HonestSignDataContext(_applicationData);
            // Local time is compared with ExpirationDate. A null expiration never satisfies the
            // comparison, so such codes are kept.
            var now = DateTime.Now;
            // Matching rows are loaded and marked for deletion, and SaveChanges issues the
            // deletes; with nothing expired it writes nothing.
            dataContext.Codes.RemoveRange(await dataContext.Codes.Where(c => c.ExpirationDate < now).ToListAsync(cancellationToken));
            await dataContext.SaveChangesAsync(cancellationToken);
        }

        public async Task<Result<WriteMarkingCodesResult>> WriteCodes(IReadOnlyList<ExchangeMarkingCode> codes, CancellationToken cancellationToken)
        {
            try
            {
                using var dataContext = new HonestSignDataContext(_applicationData);
                // All stored values are loaded into an ordinal set up front, so each incoming code
                // is checked in memory. New codes join the same set, so a code repeated within the
                // batch is added only once.
                var known = new HashSet<string>(await dataContext.Codes.Select(c => c.Value).ToListAsync(cancellationToken), StringComparer.Ordinal);
                var result = new WriteMarkingCodesResult();
                // Null entries and blank codes are skipped and are not counted.
                foreach (var code in codes.Where(c => !string.IsNullOrWhiteSpace(c?.Code)))
                {
                    if (!known.Add(code.Code))
                        continue;

                    dataContext.Codes.Add(new Code { Value = code.Code, Gtin = code.Gtin, BulkIssueOrderId = code.BulkIssueOrderId, ExpirationDate = code.ExpirationDate });
                    result.AddedCodes++;
                }

                // One SaveChanges covers the whole batch, so a failure there leaves none of the
                // new codes stored.
                await dataContext.SaveChangesAsync(cancellationToken);
                return Result.Ok(result);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                return Result.Fail(new ExceptionalError(e));
            }
        }
    }
}
