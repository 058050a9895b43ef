/*
 * Drives the device balances window end to end: it seeds one snapshot for DEV1 with two GTINs
 * through the balance service, enables a watch on G2 and records a watch error for it. It then
 * opens the view through the presenter factory, refreshes, ticks the watch cell of the first grid
 * row and exports a workbook. SavePicker stands in for the file picker, and a null FileName counts
 * as a cancelled choice, so FileName is set only just before the export. The assertions read back
 * the stored watch settings and fixed cells of the written worksheet.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.Presenter.Base;
using SimplePacking.View.Editor.HonestSign.DeviceBalances;
using SimplePacking.View.Editor.Impl.HonestSign.DeviceBalances;
using Xunit;

namespace SimplePacking.Tests.Editor
{
    public class DeviceBalancesViewTests
    {
        /// <summary>
        /// Registered as the picker factory in the host. CreateSaveFilePickerPresenter hands back
        /// this same instance, so setting FileName here decides where the presenter's export
        /// writes. RunAsync completes at once without any dialog.
        /// </summary>
        private sealed class SavePicker : IFilePickerPresenterFactory, ISaveFilePickerPresenter
        {
            public string FileName { get; set; }
            public bool IsCancelled => FileName == null;
            public IDirectoryPickerPresenter CreateDirectoryBrowserPickerPresenter(string initialDirectory, bool showNewFolderButton) => null;
            public ISaveFilePickerPresenter CreateSaveFilePickerPresenter(string filter, string defaultFileName) => this;
            public Task RunAsync() => Task.CompletedTask;
        }

        [Fact]
        public void RefreshShowsTranslatedStatusesAWatchEditIsSavedAndExportWritesXlsx() => UiThread.Run(async () =>
        {
            var picker = new SavePicker();
            using var host = new TestHost(s => s.AddSingleton<IFilePickerPresenterFactory>(picker));
            var service = host.Get<IDeviceMarkingCodesBalanceService>();
            await service.UpsertSnapshotsAsync(new[] { new DeviceCodesRemainingSnapshot { DeviceCode = "DEV1", CapturedAt = DateTime.Now,
                Items = new System.Collections.Generic.List<DeviceCodesRemainingSnapshotItem> { new DeviceCodesRemainingSnapshotItem { Gtin = "04600000000031", Remaining = 7 }, new DeviceCodesRemainingSnapshotItem { Gtin = "G2", Remaining = 2 } } } }, default);
            await service.SaveWatchSettingsAsync(new DeviceGtinWatchUpdate { DeviceCode = "DEV1", Gtin = "G2", WatchEnabled = true }, default);
            await service.SetWatchErrorAsync("DEV1", "G2", "нет связи", default);

            var view = host.Get<IDeviceMarkingCodesBalanceView>();
            var presenter = (DeviceMarkingCodesBalancePresenter)host.Get<IPresentersFactory>().CreatePresenter<IDeviceMarkingCodesBalancePresenter>(view);
            // The view is a control hosted inside a form, so its Parent is cast to get the window
            // to show and later close.
            var window = (Form)((Control)view).Parent;
            window.Show();
            await presenter.RefreshAsync();
            Assert.True(view.HasRows);

            var grid = UiThread.Find<DataGridView>(window);
            // The expected GTINs below show that row 0 holds 04600000000031, so this enables its
            // watch. The edit is saved asynchronously, so the loop polls up to 50 times, 50 ms
            // apart (about 2.5 s), until two enabled watches exist.
            grid[grid.Columns["colWatchEnabled"].Index, 0].Value = true;
            for (var i = 0; i < 50 && (await service.GetEnabledWatchSettingsAsync(default)).Count < 2; i++) await Task.Delay(50);
            Assert.Equal(new[] { "04600000000031", "G2" }, (await service.GetEnabledWatchSettingsAsync(default)).Select(w => w.Gtin).OrderBy(g => g));

            picker.FileName = System.IO.Path.Combine(host.Directory, "balances.xlsx");
            await presenter.ExportAsync();
            window.Close();
            using var workbook = new XLWorkbook(picker.FileName);
            var sheet = workbook.Worksheet(1);
            // Column 10 holds the status: its header, then an empty status for the first row and
            // the recorded watch error for the second.
            Assert.Equal("Статус", sheet.Cell(1, 10).GetString());
            Assert.Equal(new[] { "", "нет связи" }, new[] { sheet.Cell(2, 10).GetString(), sheet.Cell(3, 10).GetString() });
            // Column 5 has the remaining count 7 of the first item. The GTIN in column 3 keeps its
            // leading zero, and column 9 must be text-typed.
            Assert.Equal(7, sheet.Cell(2, 5).GetValue<int>());
            Assert.Equal(("04600000000031", XLDataType.Text), (sheet.Cell(2, 3).GetString(), sheet.Cell(2, 9).DataType));
        });
    }
}
