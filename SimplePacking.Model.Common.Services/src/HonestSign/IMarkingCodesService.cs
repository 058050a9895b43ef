using System;
using System.Collections.Generic;
using FluentResults;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using System.Threading;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.ApplicationData;

namespace SimplePacking.Model.Common.Services.HonestSign
{
    /// <summary>
    /// The local store of marking codes and the per-GTIN pointer to the last printed code.
    /// </summary>
    public interface IMarkingCodesService
    {
        Task<int?> TryGetBulkIssueOrderIdByCodeAsync(string code, CancellationToken cancellationToken);
        Task UpdateProductionDateForCodeIfEmptyAsync(string code, DateTime productionDate, CancellationToken cancellationToken);
        Task UpdateLastPrintedMcCodeForGtinAsync(string code, CancellationToken cancellationToken);

        /// <summary>
        /// Moves the GTIN's pointer back to the code before it. Changes are only tracked on the
        /// given context; the caller saves them.
        /// </summary>
        Task UpdateLastPrintedMcCodeToPrevForGtinAsync(StatisticsDataContext dataContext, string gtin, CancellationToken cancellationToken);

        Task DeleteExpiredCodesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// The distinct bulk issue orders the stored codes among these came from.
        /// </summary>
        Task<IReadOnlyCollection<int>> GetDistinctBulkIssueOrderIdsByCodesAsync(IEnumerable<string> codes, CancellationToken cancellationToken);

        /// <summary>
        /// Adds the codes the store does not hold yet.
        /// </summary>
        Task<Result<WriteMarkingCodesResult>> WriteCodes(IReadOnlyList<ExchangeMarkingCode> codes, CancellationToken cancellationToken);
    }
}
