/*
 * Records scanned or printed marking codes as portions inside boxes inside pallets, kept
 * separately for each packing mode, and lets the caller undo, close, reopen and delete them. Each
 * public method opens its own StatisticsDataContext from _applicationData, changes it and saves
 * once at the end. Every lookup takes the newest pallet or box by DateTime for the mode. That is
 * why closing and reopening stamp DateTime with the current time: the touched record becomes the
 * newest one the next call finds. Marking-code bookkeeping for a portion goes through
 * _markingCodesService alongside the save.
 */
using FluentResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.HonestSign.Utilisation;
using SimplePacking.Model.Common.Services.ProductionDate;
using SimplePacking.Model.Common.Services.ProductionTasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Label;
using Common.Labels;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using StatisticsDataContext = SimplePacking.Model.Common.Services.ApplicationData.StatisticsDataContext;

namespace SimplePacking.Model.Common.Services.Aggregation
{
    partial class AggregationService : IAggregationService
    {
        private readonly ILogger<AggregationService> _logger;
        private readonly ICurrentProjectService _currentProjectService;
        private readonly IApplicationData _applicationData;
        private readonly HonestSign.IMarkingCodesService _markingCodesService;
        private readonly IProductionDateProvider _productionDateProvider;
        private readonly IActiveProductionTaskContext _activeProductionTaskContext;

        /// <summary>
        /// Number of ids sent in one query by DeletePortionsByIdsAsync, which keeps each Contains
        /// list at most this long.
        /// </summary>
        internal const int PortionIdQueryBatchSize = 500;
        internal const int DocumentDisplayUpdateBatchSize = 250;

        public AggregationService(ILogger<AggregationService> logger,
            ICurrentProjectService currentProjectService,
            IApplicationData applicationData,
            HonestSign.IMarkingCodesService markingCodesService,
            IProductionDateProvider productionDateProvider,
            IActiveProductionTaskContext activeProductionTaskContext)
        {
            _logger = logger;
            _currentProjectService = currentProjectService;
            _applicationData = applicationData;
            _markingCodesService = markingCodesService;
            _productionDateProvider = productionDateProvider;
            _activeProductionTaskContext = activeProductionTaskContext;
        }

        /// <summary>
        /// Finds the marking code printed on a label. A barcode whose formula mentions CRPTGET wins
        /// over one mentioning NEXTMC, and the first match of each kind is used. Returns null when
        /// neither is present, and AddIfFoundAsync then does nothing.
        /// </summary>
        private string GetDataMatrixValue(LabelTemplate2024 labelTemplate)
        {
            // Throws when no project is attached, even though the label lookup below does not use
            // the project.
            if (_currentProjectService.Project == null)
            {
                throw new ArgumentNullException("Project is not attached");
            }

            // CRPTGET formula first
            var crpt = labelTemplate.Items.OfType<BarcodeLabel>()
                .FirstOrDefault(x => x.Formula != null && x.Formula.Contains("CRPTGET"));

            if (crpt != null)
                return crpt.Value;

            var nextMc = labelTemplate.Items.OfType<BarcodeLabel>()
                .FirstOrDefault(x => x.Formula != null && x.Formula.Contains("NEXTMC"));

            if (nextMc != null)
                return nextMc.Value;

            return null;
        }

        public async Task AddIfFoundAsync(AggregationPackingMode packingMode, LabelTemplate2024 labelTemplate, CancellationToken cancellationToken)
        {
            var dataMatrixValue = GetDataMatrixValue(labelTemplate);
            await AddIfFoundAsync(packingMode, dataMatrixValue, cancellationToken);
        }

        public async Task AddIfFoundAsync(AggregationPackingMode packingMode, string dataMatrixValue, CancellationToken cancellationToken)
        {
            // Labels without a marking code add no portion and open no pallet or box.
            if (string.IsNullOrWhiteSpace(dataMatrixValue))
            {
                return;
            }

            // Without a project both GTIN and product name stay null, and the portion is still
            // saved.
            var gtin = _currentProjectService.Project?.GetCurrentGtin();
            var productName = _currentProjectService.Project?.SelectedProduct != null
                ? (string)_currentProjectService.Project.SelectedProduct["Name"]
                : null;

            // Portions added from a label count as not scanner-validated and always get sequence
            // number 1.
            await AddPortionAsync(new AddAggregationPortionRequest
            {
                PackingMode = packingMode,
                Tp = dataMatrixValue,
                Gtin = gtin,
                ProductName = productName,
                ValidatedByScanner = false,
                SequenceNumber = 1
            }, cancellationToken);
        }

        /// <summary>
        /// Adds one portion to the newest open box of the newest open pallet for the mode, creating
        /// either when none exists. The pallet, box and portion are only tracked until the single
        /// SaveChangesAsync at the end. New containers are therefore saved together with their
        /// first portion, or not at all if that save fails.
        /// </summary>
        public async Task<AggregationPortion> AddPortionAsync(AddAggregationPortionRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            using (var dataContext = new StatisticsDataContext(_applicationData))
            {
                var mode = (byte)request.PackingMode;
                var pallet = await GetOrCreateOpenPalletAsync(dataContext, mode, cancellationToken);
                var box = await GetOrCreateOpenBoxAsync(dataContext, pallet, cancellationToken);

                // An empty or missing code is stored as an empty string. A blank code gets no
                // OrderCode and IsWeight is false.
                var portion = new AggregationPortion
                {
                    DateTime = DateTime.Now,
                    TP = request.Tp ?? string.Empty,
                    OrderCode = string.IsNullOrWhiteSpace(request.Tp) ? null : MarkingCodeWeightHelper.ToOrderCode(request.Tp),
                    GTIN = request.Gtin,
                    Name = request.ProductName,
                    GrossWeight = request.GrossWeight,
                    NetWeight = request.NetWeight,
                    IsWeight = !string.IsNullOrEmpty(request.Tp) && request.Tp.Contains("\u001D3103"),
                    SequenceNumber = request.SequenceNumber,
                    ValidatedByScanner = request.ValidatedByScanner
                };

                // Only a real code is looked up in the marking-code store. A blank one just takes
                // the active task id below.
                if (!string.IsNullOrWhiteSpace(request.Tp))
                {
                    var parts = request.Tp.Split(new[] { "\u001D3103" }, StringSplitOptions.None);
                    portion.BulkIssueOrderId = await _markingCodesService.TryGetBulkIssueOrderIdByCodeAsync(parts[0], cancellationToken);
                    if (_activeProductionTaskContext.HasActiveTask)
                    {
                        portion.ProductionTaskId = _activeProductionTaskContext.TaskId;
                    }

                    // A missing production date is not an error here. The portion is saved without
                    // one and a warning lists the provider's errors.
                    var productionDateResult = _productionDateProvider.GetProductionDate(_currentProjectService.Project);
                    if (productionDateResult.IsSuccess)
                    {
                        portion.ProductionDate = productionDateResult.Value;
                        // The date is passed on to the stored code, which, as the method name
                        // says, only receives it when it has none yet.
                        await _markingCodesService.UpdateProductionDateForCodeIfEmptyAsync(
                            parts[0], productionDateResult.Value, cancellationToken);
                    }
                    else
                    {
                        _logger.LogWarning("Production date is not set for aggregation portion: {Errors}",
                            string.Join("; ", productionDateResult.Errors.Select(e => e.Message)));
                    }
                    await _markingCodesService.UpdateLastPrintedMcCodeForGtinAsync(parts[0], cancellationToken);
                }
                else if (_activeProductionTaskContext.HasActiveTask)
                {
                    portion.ProductionTaskId = _activeProductionTaskContext.TaskId;
                }

                // The box is linked through the navigation property rather than an id, because a
                // box created in this call has no key until the save.
                portion.AggregationBox = box;
                dataContext.AggregationPortions.Add(portion);
                await dataContext.SaveChangesAsync(cancellationToken);

                return portion;
            }
        }

        /// <summary>
        /// Returns the newest open pallet of this mode, or a new one added to the context with a
        /// placeholder TPIC that is not yet saved.
        /// </summary>
        private async Task<AggregationPallet> GetOrCreateOpenPalletAsync(StatisticsDataContext dataContext, byte packingMode, CancellationToken cancellationToken)
        {
            var pallet = await dataContext.AggregationPallets
                .OrderByDescending(p => p.DateTime)
                .FirstOrDefaultAsync(p => !p.IsClosed && p.PackingMode == packingMode, cancellationToken);

            if (pallet != null)
            {
                return pallet;
            }

            pallet = new AggregationPallet
            {
                TPIC = "Незакрытая паллета",
                DateTime = DateTime.Now,
                IsClosed = false,
                PackingMode = packingMode
            };

            dataContext.AggregationPallets.Add(pallet);
            return pallet;
        }

        private static async Task<AggregationBox> GetOrCreateOpenBoxAsync(StatisticsDataContext dataContext, AggregationPallet pallet, CancellationToken cancellationToken)
        {
            AggregationBox openBox = null;
            // A pallet created in this call has not been saved and has no positive id, so no query
            // is made and a new box is created for it.
            if (pallet.AggregationPalletId > 0)
            {
                openBox = await dataContext.AggregationBoxes
                    .Where(candidate => candidate.AggregationPalletId == pallet.AggregationPalletId && !candidate.IsClosed)
                    .OrderByDescending(candidate => candidate.DateTime)
                    .FirstOrDefaultAsync(cancellationToken);
            }

            if (openBox != null)
            {
                return openBox;
            }

            // The new box carries a placeholder TPIC until CloseBoxAsync replaces it with the
            // label value.
            openBox = new AggregationBox
            {
                TPIC = "Незакрытый ящик",
                DateTime = DateTime.Now,
                IsClosed = false,
                AggregationPallet = pallet
            };

            dataContext.AggregationBoxes.Add(openBox);
            return openBox;
        }

        /// <summary>
        /// Update marks the whole pallet as modified, not only the changed fields, and the save
        /// happens at once. The tracked entity is returned.
        /// </summary>
        private async Task<AggregationPallet> UpdatePalletAsync(AggregationPallet aggregationPallet, StatisticsDataContext aggregationDataContext, CancellationToken cancellationToken)
        {
            EntityEntry<AggregationPallet> updateResult = aggregationDataContext.AggregationPallets.Update(aggregationPallet);
            await aggregationDataContext.SaveChangesAsync(cancellationToken);
            return updateResult.Entity;
        }

        /// <summary>
        /// Adds every given pallet as new in a fresh context and saves once. Any exception,
        /// including one from enumerating the sequence, is logged and returned as a failed result
        /// instead of thrown.
        /// </summary>
        public async Task<Result<bool>> SavePalletsAsync(IEnumerable<AggregationPallet> pallets, CancellationToken cancellationToken)
        {
            try
            {
                using (var dataContext = new StatisticsDataContext(_applicationData))
                {
                    await dataContext.AggregationPallets.AddRangeAsync(pallets, cancellationToken);
                    await dataContext.SaveChangesAsync(cancellationToken);
                    return Result.Ok();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Undoes the newest portion in the newest open box of the newest open pallet for the mode.
        /// Boxes and portions are loaded eagerly so the in-memory collections can be inspected and
        /// changed. It returns a copy of the removed portion, or null when there was no open
        /// pallet, open box or portion. Portions in closed boxes are never removed here.
        /// </summary>
        public async Task<AggregationPortion> CancelPortionAsync(AggregationPackingMode packingMode, CancellationToken cancellationToken)
        {
            AggregationPortion cancelledPortion = null;
            var mode = (byte)packingMode;
            using (var dataContext = new StatisticsDataContext(_applicationData))
            {
                var pallet = await dataContext.AggregationPallets
                    .Include(p => p.AggregationBoxes)
                    .ThenInclude(b => b.AggregationPortions)
                    .OrderByDescending(p => p.DateTime)
                    .FirstOrDefaultAsync(p => !p.IsClosed && p.PackingMode == mode, cancellationToken);

                if (pallet != null)
                {
                    var box = pallet.AggregationBoxes
                        .OrderByDescending(b => b.DateTime)
                        .FirstOrDefault(b => !b.IsClosed);

                    if (box != null)
                    {
                        var portion = box.AggregationPortions
                            .OrderByDescending(x => x.DateTime)
                            .FirstOrDefault();

                        if (portion != null)
                        {
                            // The copy is taken before removal so the caller gets the portion's
                            // values, detached from this context.
                            cancelledPortion = ClonePortion(portion);

                            box.AggregationPortions.Remove(portion);

                            // A box left empty is taken off its pallet. A pallet left without
                            // boxes is removed from the context, so the next AddPortionAsync
                            // starts a new pallet.
                            if (box.AggregationPortions.Count == 0)
                            {
                                pallet.AggregationBoxes.Remove(box);

                                if (pallet.AggregationBoxes.Count == 0)
                                {
                                    dataContext.AggregationPallets.Remove(pallet);
                                }
                            }

                            // Only portions with a code moved the last printed code for their
                            // GTIN. That move is reversed here with the same context, so anything
                            // it tracks there is committed by the save below.
                            if (!string.IsNullOrWhiteSpace(portion.TP))
                            {
                                await _markingCodesService.UpdateLastPrintedMcCodeToPrevForGtinAsync(dataContext, portion.GTIN, cancellationToken);
                            }
                        }
                    }
                }

                // Runs even when nothing was found, in which case it has nothing to write.
                await dataContext.SaveChangesAsync(cancellationToken);
            }

            return cancelledPortion;
        }
        /// <summary>
        /// Copies the scalar fields and the box id but not the AggregationBox navigation, so the
        /// copy holds no reference to tracked entities.
        /// </summary>
        private static AggregationPortion ClonePortion(AggregationPortion portion)
        {
            return new AggregationPortion
            {
                AggregationPortionId = portion.AggregationPortionId,
                Name = portion.Name,
                GTIN = portion.GTIN,
                TP = portion.TP,
                OrderCode = portion.OrderCode,
                DateTime = portion.DateTime,
                ProductionDate = portion.ProductionDate,
                IsWeight = portion.IsWeight,
                GrossWeight = portion.GrossWeight,
                NetWeight = portion.NetWeight,
                SequenceNumber = portion.SequenceNumber,
                ValidatedByScanner = portion.ValidatedByScanner,
                BulkIssueOrderId = portion.BulkIssueOrderId,
                ProductionTaskId = portion.ProductionTaskId,
                UtilisationDisplay = portion.UtilisationDisplay,
                CirculationDisplay = portion.CirculationDisplay,
                AggregationBoxId = portion.AggregationBoxId
            };
        }

        /// <summary>
        /// Removes the given pallet through a new context and saves. Anything that happens to its
        /// boxes and portions depends on the model's delete rules.
        /// </summary>
        public async Task DeletePalletAsync(AggregationPallet aggregationPallet, CancellationToken cancellationToken)
        {
            using (var aggregationDataContext = new StatisticsDataContext(_applicationData))
            {
                aggregationDataContext.AggregationPallets.Remove(aggregationPallet);
                await aggregationDataContext.SaveChangesAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Reopens the most recently closed box of the newest open pallet. Its label value is
        /// replaced by a placeholder, and its DateTime is set to now. That makes it the newest box,
        /// so the next AddPortionAsync fills it rather than any other open box. Nothing happens
        /// when no open pallet or closed box exists.
        /// </summary>
        public async Task CancelCloseBoxAsync(AggregationPackingMode packingMode, CancellationToken cancellationToken)
        {
            var mode = (byte)packingMode;
            using (var aggregationDataContext = new StatisticsDataContext(_applicationData))
            {
                var pallet = await aggregationDataContext.AggregationPallets
                    .Include(p => p.AggregationBoxes)
                    .OrderByDescending(p => p.DateTime)
                    .FirstOrDefaultAsync(p => !p.IsClosed && p.PackingMode == mode, cancellationToken);

                if (pallet == null)
                {
                    return;
                }

                var box = pallet.AggregationBoxes
                    .OrderByDescending(b => b.DateTime)
                    .FirstOrDefault(b => b.IsClosed);

                if (box == null)
                {
                    return;
                }

                box.IsClosed = false;
                box.TPIC = "Незакрытая коробка";
                box.DateTime = DateTime.Now;
                aggregationDataContext.AggregationBoxes.Update(box);

                await aggregationDataContext.SaveChangesAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Reopens the newest closed pallet of the mode with a placeholder TPIC. Setting DateTime
        /// to now makes it newer than any pallet already open, so later lookups pick this one. Its
        /// boxes are not changed.
        /// </summary>
        public async Task CancelClosePalletAsync(AggregationPackingMode packingMode, CancellationToken cancellationToken)
        {
            var mode = (byte)packingMode;
            using (var aggregationDataContext = new StatisticsDataContext(_applicationData))
            {
                var pallet = await aggregationDataContext.AggregationPallets.OrderByDescending(x => x.DateTime)
                    .FirstOrDefaultAsync(x => x.IsClosed && x.PackingMode == mode, cancellationToken);

                if (pallet == null)
                {
                    return;
                }

                pallet.IsClosed = false;
                pallet.TPIC = "Незакрытая паллета";
                pallet.DateTime = DateTime.Now;

                await UpdatePalletAsync(pallet, aggregationDataContext, cancellationToken);
            }
        }

        /// <summary>
        /// Closes the newest open box of the newest open pallet and stores the label's aggregation
        /// barcode as its TPIC. The next AddPortionAsync then starts a new box on the same pallet.
        /// It does nothing without an open pallet or open box.
        /// </summary>
        public async Task CloseBoxAsync(AggregationPackingMode packingMode, LabelTemplate2024 labelTemplate, CancellationToken cancellationToken)
        {
            var mode = (byte)packingMode;
            using (var aggregationDataContext = new StatisticsDataContext(_applicationData))
            {
                var pallet = await aggregationDataContext.AggregationPallets
                    .Include(p => p.AggregationBoxes)
                    .OrderByDescending(p => p.DateTime)
                    .FirstOrDefaultAsync(x => !x.IsClosed && x.PackingMode == mode, cancellationToken);

                if (pallet == null)
                {
                    return;
                }

                var box = pallet.AggregationBoxes
                    .OrderByDescending(b => b.DateTime)
                    .FirstOrDefault(x => !x.IsClosed);

                if (box == null)
                {
                    return;
                }

                box.TPIC = GetTPIC(labelTemplate);
                box.DateTime = DateTime.Now;
                box.IsClosed = true;

                aggregationDataContext.AggregationBoxes.Update(box);
                await aggregationDataContext.SaveChangesAsync(cancellationToken);
            }
        }

        /// <summary>
        /// Takes the value of the first barcode item marked IsUsedForAggregation. A null template
        /// or no such item gives an empty string, so a closed box or pallet may have an empty TPIC.
        /// </summary>
        private string GetTPIC(LabelTemplate2024 labelTemplate)
        {
            var barcodeLabel = labelTemplate != null
                ? labelTemplate.Items.FirstOrDefault(x => x is BarcodeLabel label && label.IsUsedForAggregation)
                : null;
            if (barcodeLabel != null)
            {
                return ((BarcodeLabel)barcodeLabel).Value;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Closes the newest open pallet of the mode with the label value as TPIC. Its boxes are
        /// left as they are, and the next AddPortionAsync opens a new pallet and box.
        /// </summary>
        public async Task ClosePalletAsync(AggregationPackingMode packingMode, LabelTemplate2024 labelTemplate, CancellationToken cancellationToken)
        {
            var mode = (byte)packingMode;
            using (var aggregationDataContext = new StatisticsDataContext(_applicationData))
            {
                var pallet = await aggregationDataContext.AggregationPallets.OrderByDescending(x => x.DateTime)
                    .FirstOrDefaultAsync(x => !x.IsClosed && x.PackingMode == mode, cancellationToken);

                if (pallet == null)
                {
                    return;
                }

                pallet.TPIC = GetTPIC(labelTemplate);
                pallet.DateTime = DateTime.Now;
                pallet.IsClosed = true;

                await UpdatePalletAsync(pallet, aggregationDataContext, cancellationToken);
            }
        }

        public async Task DeletePortionAsync(AggregationPortion portion, CancellationToken cancellationToken)
        {
            // A null portion or one with no positive id, which has never been saved, is ignored.
            if (portion == null || portion.AggregationPortionId <= 0)
            {
                return;
            }

            await DeletePortionsByIdsAsync(new[] { portion.AggregationPortionId }, null, cancellationToken);
        }

        /// <summary>
        /// Deletes the portions with these ids, querying them in batches. Without a session a
        /// context of its own is opened and disposed here; with one, its context is used.
        /// </summary>
        internal async Task DeletePortionsByIdsAsync(IReadOnlyCollection<int> portionIds, IAggregationDbSession session, CancellationToken cancellationToken)
        {
            // With a session the caller's context is used and not disposed here, and the caller
            // stays in control of its lifetime. Without one, a private session is created and
            // disposed at the end, and using accepts the null case.
            using (var ownSession = session == null ? new AggregationDbSession(_applicationData) : null)
            {
                var dataContext = (session ?? ownSession).Context;
                // Ids are numbered and grouped by index divided by the batch size. For 1200 ids
                // that gives groups 0, 1 and 2 of 500, 500 and 200. An empty collection makes no
                // queries.
                foreach (var batch in portionIds.Select((id, index) => (id, index)).GroupBy(x => x.index / PortionIdQueryBatchSize, x => x.id))
                {
                    var ids = batch.ToList();
                    // Each batch is loaded and marked for removal. Ids that match no row are
                    // skipped without error.
                    dataContext.AggregationPortions.RemoveRange(
                        await dataContext.AggregationPortions.Where(p => ids.Contains(p.AggregationPortionId)).ToListAsync(cancellationToken));
                }

                // One save after all batches commits every deletion together. With a caller's
                // session this also commits any other changes pending in that context.
                await dataContext.SaveChangesAsync(cancellationToken);
            }
        }
    }
}
