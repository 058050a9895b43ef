/*
 * Declares the operations for grouping scanned portions into boxes and boxes into pallets for each
 * packing mode. It also covers closing, reopening and deleting boxes and pallets, and merging,
 * cleaning up and exporting statistics. Saving pallets, merging, cleanup and export return
 * FluentResults values, so their failures arrive as data alongside the result.
 * IAggregationDbSession hands out a statistics context along with a Dispose that ends the session.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Label;
using FluentResults;
using SimplePacking.Model.Common.Services.Aggregation.Models;

namespace SimplePacking.Model.Common.Services.Aggregation
{
    public interface IAggregationService
    {
        Task AddIfFoundAsync(AggregationPackingMode packingMode, LabelTemplate2024 labelTemplate, CancellationToken cancellationToken);
        /// <summary>
        /// Takes the DataMatrix value as text, where the overload above takes a label template.
        /// </summary>
        Task AddIfFoundAsync(AggregationPackingMode packingMode, string dataMatrixValue, CancellationToken cancellationToken);
        Task<AggregationPortion> AddPortionAsync(AddAggregationPortionRequest request, CancellationToken cancellationToken);
        Task<Result<bool>> SavePalletsAsync(IEnumerable<AggregationPallet> pallets, CancellationToken cancellationToken);
        Task<AggregationPortion> CancelPortionAsync(AggregationPackingMode packingMode, CancellationToken cancellationToken);
        Task DeletePalletAsync(AggregationPallet aggregationPallet, CancellationToken cancellationToken);
        Task CancelCloseBoxAsync(AggregationPackingMode packingMode, CancellationToken cancellationToken);
        Task CancelClosePalletAsync(AggregationPackingMode packingMode, CancellationToken cancellationToken);
        Task CloseBoxAsync(AggregationPackingMode packingMode, LabelTemplate2024 labelTemplate, CancellationToken cancellationToken);
        Task ClosePalletAsync(AggregationPackingMode packingMode, LabelTemplate2024 labelTemplate, CancellationToken cancellationToken);
        Task DeletePortionAsync(AggregationPortion portion, CancellationToken cancellationToken);
        /// <summary>
        /// The counts in MergeStatisticsResult keep added portions apart from those skipped as
        /// duplicates and those skipped as non-HonestSign.
        /// </summary>
        Task<Result<MergeStatisticsResult>> MergeAsync(string file, CancellationToken cancellationToken);
        Task<Result<NonHonestSignStatisticsCleanupResult>> CleanupNonHonestSignStatisticsAsync(CancellationToken cancellationToken);
        Task<UnclosedAggregationInfo> GetUnclosedAggregationInfoAsync(CancellationToken cancellationToken);
        Task<OpenAggregationTreeDto> GetTreeDtoAsync(AggregationPackingMode packingMode, CancellationToken cancellationToken);
        Task<bool> OpenTreeHasHonestSignPortionsAsync(AggregationPackingMode packingMode, CancellationToken cancellationToken);

        /// <summary>
        /// Writes this station's statistics to the file and clears them here; true when unclosed
        /// boxes or pallets went with them. With no statistics nothing is written.
        /// </summary>
        Task<Result<bool>> ExportStatisticsAsync(string file, CancellationToken cancellationToken);
    }

    public interface IAggregationDbSession : System.IDisposable
    {
        StatisticsDataContext Context { get; }
    }
}
