/*
 * Tests of the aggregation service, which groups marking codes into portions, boxes and pallets.
 * Each test builds its own TestHost, takes the service from it and drives it through adds, closes,
 * cancels, deletes, saves, merges or cleanup. The results are checked against the tree from
 * GetTreeDtoAsync, the service's result counts, or rows read back through fresh data contexts on
 * the host's databases. The merge test uses a second host's Statistics.db as the file to merge in.
 */
using System.Linq;
using System.Threading.Tasks;
using Common.Label;
using Common.Labels;
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services.Aggregation;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.Models.IssueOrders;
using Xunit;

namespace SimplePacking.Tests.Common
{
    public class AggregationServiceTests
    {
        private const string Gtin = "04600000000001";
        /// <summary>
        /// For example, McCode(1) gives "01" + "04600000000001" + "21SERIAL1", which is
        /// "010460000000000121SERIAL1". Each n gives a distinct code under the same GTIN.
        /// </summary>
        private static string McCode(int n) => "01" + Gtin + "21SERIAL" + n;

        /// <summary>
        /// The template holds only the given items, so only their barcodes can affect the call.
        /// </summary>
        private static LabelTemplate2024 Template(params LabelItem[] items) => new LabelTemplate2024 { Items = items.ToList() };

        [Fact]
        public async Task PacksPortionsIntoBoxesAndPalletsAndClosesThem()
        {
            using var host = new TestHost();
            host.Get<ICurrentProjectService>().Project = new global::Common.Project();
            var service = host.Get<IAggregationService>();
            var mode = AggregationPackingMode.AggregationTree;

            // CRPTGET wins over NEXTMC.
            await service.AddIfFoundAsync(mode, Template(new BarcodeLabel { Formula = "NEXTMC()", Value = "next" }, new BarcodeLabel { Formula = "CRPTGET()", Value = McCode(1) }), default);
            // A code can be added as a plain string as well as through a template's barcode.
            await service.AddIfFoundAsync(mode, McCode(2), default);
            // A blank code adds nothing: the first box ends up holding only McCode(1) and
            // McCode(2).
            await service.AddIfFoundAsync(mode, " ", default);
            // The closed box takes its label from the barcode flagged IsUsedForAggregation, here
            // "BOX-1".
            await service.CloseBoxAsync(mode, Template(new BarcodeLabel { Value = "BOX-1", IsUsedForAggregation = true }), default);
            // A code added after the box closes starts a new open box in the same pallet, labelled
            // "Незакрытый ящик".
            await service.AddIfFoundAsync(mode, McCode(3), default);

            var tree = await service.GetTreeDtoAsync(mode, default);
            var pallet = Assert.Single(tree.Pallets);
            Assert.Equal(new[] { "BOX-1", "Незакрытый ящик" }, pallet.Boxes.Select(b => b.Tpic));
            Assert.Equal(new[] { McCode(1), McCode(2) }, pallet.Boxes[0].Portions.Select(p => p.Tp));
            // Each packing mode has its own tree, so Single mode sees no pallets here.
            Assert.Empty((await service.GetTreeDtoAsync(AggregationPackingMode.Single, default)).Pallets);

            // With no template, the open box holding McCode(3) is closed without a label.
            await service.CloseBoxAsync(mode, null, default);
            await service.ClosePalletAsync(mode, Template(new BarcodeLabel { Value = "PAL-1", IsUsedForAggregation = true }), default);
            Assert.Equal(("PAL-1", true), (await service.GetTreeDtoAsync(mode, default)).Pallets.Select(p => (p.Tpic, p.IsClosed)).Single());
            // Once the pallet is closed, no open tree holds Honest Sign portions; after the two
            // cancels below, one does again.
            Assert.False(await service.OpenTreeHasHonestSignPortionsAsync(mode, default));

            // The cancels go in reverse order of the closes: first the pallet is reopened, then
            // the last box.
            await service.CancelClosePalletAsync(mode, default);
            await service.CancelCloseBoxAsync(mode, default);
            pallet = (await service.GetTreeDtoAsync(mode, default)).Pallets.Single();
            Assert.Equal("Незакрытая паллета", pallet.Tpic);
            Assert.Equal("Незакрытая коробка", pallet.Boxes.Single(b => !b.IsClosed).Tpic);
            Assert.True(await service.OpenTreeHasHonestSignPortionsAsync(mode, default));
            var unclosed = await service.GetUnclosedAggregationInfoAsync(default);
            // One pallet and one box are open again after the two cancels.
            Assert.Equal((1, 1), (unclosed.UnclosedPalletsCount, unclosed.UnclosedBoxesCount));

            // Only the id is set, so the portion is found by its id alone; the three portions drop
            // to two.
            await service.DeletePortionAsync(new AggregationPortion { AggregationPortionId = pallet.Boxes[0].Portions[0].AggregationPortionId }, default);
            Assert.Equal(2, (await service.GetTreeDtoAsync(mode, default)).Pallets.Single().Boxes.Sum(b => b.Portions.Count));

            // Deleting the pallet also removes its boxes' portions from Statistics.db, which a
            // fresh context then confirms.
            await service.DeletePalletAsync(new AggregationPallet { AggregationPalletId = pallet.AggregationPalletId }, default);
            Assert.Empty((await service.GetTreeDtoAsync(mode, default)).Pallets);
            using var context = new StatisticsDataContext(host.ApplicationData);
            Assert.Equal(0, await context.AggregationPortions.AsQueryable().CountAsync());
        }

        [Fact]
        public async Task CancellingThePortionRollsBackTheLastPrintedCodeAndDropsEmptiedLevels()
        {
            using var host = new TestHost();
            using (var honestSign = new HonestSignDataContext(host.ApplicationData))
            {
                // Three codes are seeded in HonestSign.db, all under issue order 7, so added
                // portions can be traced back to that order.
                honestSign.Codes.AddRange(Enumerable.Range(1, 3).Select(n => new Code { Value = McCode(n), Gtin = Gtin, BulkIssueOrderId = 7 }));
                honestSign.SaveChanges();
            }

            var service = host.Get<IAggregationService>();
            await service.AddPortionAsync(new AddAggregationPortionRequest { PackingMode = AggregationPackingMode.Single, Tp = McCode(1), Gtin = Gtin }, default);
            // McCode(2) is followed by a group separator and a suffix. The test expects the
            // portion to count as weight, with OrderCode cut back to McCode(2) and order 7 taken
            // from the seeded code.
            var added = await service.AddPortionAsync(new AddAggregationPortionRequest { PackingMode = AggregationPackingMode.Single, Tp = McCode(2) + "\u001D3103001250", Gtin = Gtin }, default);
            Assert.Equal((7, true, McCode(2)), (added.BulkIssueOrderId.Value, added.IsWeight, added.OrderCode));
            // The last printed code for the GTIN follows the portion added last.
            Assert.Equal(McCode(2), LastPrinted(host));

            // Cancelling returns the removed portion and rolls the last printed code back to the
            // one before it.
            var cancelled = await service.CancelPortionAsync(AggregationPackingMode.Single, default);
            Assert.Equal(added.AggregationPortionId, cancelled.AggregationPortionId);
            Assert.Equal(McCode(1), LastPrinted(host));

            // Cancelling the last portion clears the last printed code and drops the box and
            // pallet it emptied; a further cancel, with nothing left, gives null.
            await service.CancelPortionAsync(AggregationPackingMode.Single, default);
            Assert.Null(LastPrinted(host));
            Assert.Empty((await service.GetTreeDtoAsync(AggregationPackingMode.Single, default)).Pallets);
            Assert.Null(await service.CancelPortionAsync(AggregationPackingMode.Single, default));
        }

        private static string LastPrinted(TestHost host)
        {
            using var context = new StatisticsDataContext(host.ApplicationData);
            // A fresh context reads the one record kept per GTIN, or null when there is none.
            return context.LastPrintedMarkingCodes.SingleOrDefault(p => p.Gtin == Gtin)?.Code;
        }

        [Fact]
        public async Task SavesPalletsAndMergesAnotherFileSkippingDuplicatesAndRenumbering()
        {
            using var host = new TestHost();
            // The second host serves only as the source file, its own Statistics.db in its own
            // directory.
            using var source = new TestHost();
            var service = host.Get<IAggregationService>();
            await service.AddIfFoundAsync(AggregationPackingMode.Single, McCode(1), default);

            // Tally of the merge: McCode(1) with a weight suffix and the second McCode(2) are
            // skipped as duplicates (2), the two empty codes as non-Honest-Sign (2), and only the
            // first McCode(2) is added (1).
            var saved = await source.Get<IAggregationService>().SavePalletsAsync(new[]
            {
                Pallet(McCode(1) + "\u001D3103000500", McCode(2), McCode(2), ""),
                Pallet(""),
            }, default);
            Assert.True(saved.IsSuccess);

            var result = await service.MergeAsync(System.IO.Path.Combine(source.Directory, "Statistics.db"), default);
            Assert.Equal((1, 2, 2), (result.Value.AddedPortions, result.Value.SkippedDuplicatePortions, result.Value.SkippedNonHonestSignPortions));
            var pallets = (await service.GetTreeDtoAsync(AggregationPackingMode.Single, default)).Pallets;
            // The host's own pallet keeps id 1 and the merged pallet is renumbered to 2. The
            // source's second pallet, which holds only an empty code, doesn't appear.
            Assert.Equal(new[] { 1, 2 }, pallets.Select(p => p.AggregationPalletId));
            Assert.Equal(McCode(2), pallets[1].Boxes.Single().Portions.Single().Tp);
        }

        /// <summary>
        /// Builds a pallet with one box that holds a portion for each code given, all under the
        /// test GTIN.
        /// </summary>
        private static AggregationPallet Pallet(params string[] codes) => new AggregationPallet
        {
            TPIC = "P", DateTime = System.DateTime.Now,
            AggregationBoxes = { new AggregationBox { TPIC = "B", AggregationPortions = codes.Select(c => new AggregationPortion { TP = c, GTIN = Gtin }).ToList() } }
        };

        [Fact]
        public async Task RefusesToMergeAFileThatIsNotAStatisticsDatabase()
        {
            using var host = new TestHost();
            // HonestSign.db lies in the same folder but isn't a statistics database, so the merge
            // fails with an "Incompatible" error.
            var result = await host.Get<IAggregationService>().MergeAsync(System.IO.Path.Combine(host.Directory, "HonestSign.db"), default);
            Assert.True(result.IsFailed);
            Assert.Contains("Incompatible", result.Errors.Single().Message);
        }

        [Fact]
        public async Task CleanupRemovesPortionsWithoutCodeAndTheLevelsTheyEmptied()
        {
            using var host = new TestHost();
            // The first pallet holds a whitespace-only code and McCode(1); the second holds only
            // an empty code.
            var saved = await host.Get<IAggregationService>().SavePalletsAsync(new[] { Pallet(" \t\r\n", McCode(1)), Pallet("") }, default);
            var result = await host.Get<IAggregationService>().CleanupNonHonestSignStatisticsAsync(default);
            // Both code-less portions are deleted, together with the second pallet and its box,
            // which they emptied. The first box keeps McCode(1), so it and its pallet stay.
            Assert.Equal((2, 1, 1), (result.Value.DeletedPortions, result.Value.DeletedBoxes, result.Value.DeletedPallets));
        }
    }
}
