/*
 * Runs desktop-level checks against a real TestHost. They cover writing the packing-list
 * templates, start-up error messages, packing-list preview refusals and slip printing, label
 * copies and repeats, and finding scales and the PLU keyboard from environment variables. They
 * also cover switching the UI language on a UI thread and mapping the open aggregation tree to
 * packing-list rows. Printed lists the printer output files in name order, so tests can count the
 * prints and read them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Label;
using Common.Labels;
using Melvania.UsbScanner;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.OperatorWorkplace.Services.ForProject;
using SimplePacking.Model.OperatorWorkplace.Services.Packing;
using SimplePacking.Model.OperatorWorkplace.Services.PluKeyboard;
using SimplePacking.Model.OperatorWorkplace.Services.Scales;
using SimplePackingDesktop;
using Xunit;

namespace SimplePacking.Tests.Desktop
{
    /// <summary>
    /// The desktop writes under the user's folders and reads devices from the environment, so
    /// each test points both at folders of its own.
    /// </summary>
    public class DesktopTests : IDisposable
    {
        /// <summary>
        /// The "N" Guid format makes the folder name unique. xUnit builds a new instance for each
        /// test, so every test gets a fresh folder.
        /// </summary>
        private readonly string _home = Path.Combine(Path.GetTempPath(), "sp-tests", Guid.NewGuid().ToString("N"));

        public DesktopTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
            Environment.SetEnvironmentVariable("SP_PRINTER_OUTPUT", Path.Combine(_home, "printer"));
        }

        public void Dispose()
        {
            // Environment variables are process-wide, so leaving them set would send later tests'
            // config and printer output into this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("SP_PRINTER_OUTPUT", null);
        }

        /// <summary>
        /// Directory.GetFiles throws when the printer folder does not exist, which is why the
        /// no-project check below tests Directory.Exists instead.
        /// </summary>
        private string[] Printed() => Directory.GetFiles(Path.Combine(_home, "printer")).OrderBy(f => f).ToArray();

        [Fact]
        public async Task StartWritesTemplatesKeepingEditedOnesAndShowsTheProjectLoadErrorTranslated()
        {
            Utils.UploadDefaultPackingLists();
            // Four default templates are expected. The second upload must leave the edited first
            // file as it is.
            var templates = Directory.GetFiles(Utils.PackingListTemplatesDir, "*.repx", SearchOption.AllDirectories);
            Assert.Equal(4, templates.Length);
            File.WriteAllText(templates[0], "edited");
            Utils.UploadDefaultPackingLists();
            Assert.Equal("edited", File.ReadAllText(templates[0]));

            using var host = new TestHost();
            // With no SPB project configured, the start returns the translated message. The checks
            // after it show the logger adapter and the statistics database are in place all the
            // same.
            Assert.Equal("Файл проекта SPB не найден", (await host.Services.StartAsync(default)).Message);
            Assert.IsType<SimplePacking.Model.Common.Services.Logging.BsLogToNLogAdapter>(Bs.Logs.Logger.Current);
            Assert.True(File.Exists(Path.Combine(host.Directory, "Statistics.db")));

            // The SPB archive is built with the SpbProjectTests helpers from a token entry and a
            // project.xml entry. Starting with it then reports the generic "Непредвиденная
            // ошибка".
            await host.Get<ISettingsService>().PutSettingsAsync(new SpbProjectSettings { SpbFileName = OperatorWorkplace.SpbProjectTests.WriteSpb(host.Directory,
                OperatorWorkplace.SpbProjectTests.Entry("token.sig", "t"), OperatorWorkplace.SpbProjectTests.Entry("project.xml", OperatorWorkplace.SpbProjectTests.ProjectXml())) });
            Assert.Equal("Непредвиденная ошибка", (await host.Services.StartAsync(default)).Message);
        }

        [Fact]
        public async Task PreviewRefusesNoBoxNoTemplateAndAMissingFileAndSlipsPrintWhenAsked()
        {
            Utils.UploadDefaultPackingLists();
            using var host = new TestHost();
            var preview = host.Get<IPackingListPreviewService>();
            var boxes = new List<object> { new object() };
            // On the thread with a Windows Forms context, as the main window calls it.
            string Refusal(Action action)
            {
                Exception refusal = null;
                // The assignment inside the lambda carries the exception out of the UI-thread
                // call. Task.FromResult only supplies the task that the delegate must return.
                UiThread.Run(() => Task.FromResult(refusal = Record.Exception(action)));
                return Assert.IsType<InvalidOperationException>(refusal).Message;
            }

            Assert.Equal("Ящик не выбран", Refusal(() => preview.PreviewBoxes(new List<object>(), null)));
            Assert.Equal("Паллета не выбрана", Refusal(() => preview.PreviewPallets(null, null)));
            // A template of only whitespace counts as not set, and a path to a file that does not
            // exist gives the separate "not found" refusal.
            var settings = new PackingListSettings { BoxTemplates = { [PackingMode.AggregationTree] = " " }, PalletTemplates = { [PackingMode.AggregationTree] = "/absent.repx" } };
            await host.Get<ISettingsService>().PutSettingsAsync(settings);
            Assert.Equal("Шаблон не задан. Откройте Настройки → Упаковочные листы.", Refusal(() => preview.PreviewBoxes(boxes, null)));
            Assert.Equal("Файл шаблона не найден", Refusal(() => preview.PreviewPallets(boxes, null)));

            var print = host.Get<IPackingListPrintService>();
            await host.Get<SimplePacking.Model.Common.Services.Aggregation.IAggregationService>().SavePalletsAsync(new[] { new AggregationPallet
            {
                TPIC = "PAL-1", IsClosed = true, PackingMode = (byte)PackingMode.Single, DateTime = DateTime.Now,
                AggregationBoxes = { new AggregationBox { TPIC = "BOX-1", IsClosed = true, AggregationPortions = { new AggregationPortion { TP = "c", Name = "Сыр", NetWeight = 1.5m } } } }
            } }, default);
            await host.Get<ISettingsService>().PutSettingsAsync(new PackingListSettings { PrintBoxSlipModes = { PackingMode.Single } });
            // Without a current project no slip is written; the printer folder is not even
            // created.
            await print.TryPrintCurrentBoxSlipAsync(PackingMode.Single, default);
            Assert.False(Directory.Exists(Path.Combine(_home, "printer")));

            host.Get<ICurrentProjectService>().Project = new global::Common.Project();
            // Both slips are requested, but only one file appears and it is the box slip. The
            // saved settings name Single only in PrintBoxSlipModes.
            await print.TryPrintCurrentBoxSlipAsync(PackingMode.Single, default);
            await print.TryPrintCurrentPalletSlipAsync(PackingMode.Single, default);
            var slip = File.ReadAllText(Printed().Single());
            Assert.Contains("Упаковочный лист на ящик", slip);
            // Each box line holds the box TPIC and the product name separated by a tab.
            Assert.Contains("BOX-1\tСыр", slip);
        }

        [Fact]
        public async Task LabelsPrintCopiesRepeatAndKeepTheLastDataMatrix()
        {
            using var host = new TestHost();
            var printer = host.Get<IPackingLabelPrinterFactory>().Create();
            var template = new LabelTemplate2024 { PrinterName = "Zebra", Width = 200, Height = 120,
                Items = { new TextBoxLabel { Text = "Сыр" }, new BarcodeLabel { Formula = "CRPTGET()", Value = "0104600000000001215abc", Y = 20 } } };

            // Two copies plus one repeat make three output files. The barcode item's Value is kept
            // as the last DataMatrix until it is cleared.
            await printer.PrintAsync(template, 2);
            await printer.RepeatLastAsync();
            Assert.Equal(3, Printed().Length);
            Assert.Equal("0104600000000001215abc", printer.GetLastDataMatrixValue);
            printer.ClearLastDataMatrixValue();
            Assert.Null(printer.GetLastDataMatrixValue);
        }

        [Fact]
        public void ScalesAndThePluKeyboardAreFoundOnlyWhenConfiguredAndConnected()
        {
            using var host = new TestHost();
            // MELVANIA_SCALES holds id:name pairs separated by semicolons, and each becomes a
            // scale shown as "name (id)". With the variable unset, no scales are found.
            Environment.SetEnvironmentVariable("MELVANIA_SCALES", "1:CAS;2:Massa-K");
            Assert.Equal(new[] { ("1", "CAS (1)"), ("2", "Massa-K (2)") }, host.Get<IAvailableScalesProvider>().GetAvailableScales().Select(s => (s.Id, s.DisplayName)));
            Environment.SetEnvironmentVariable("MELVANIA_SCALES", null);
            Assert.Empty(host.Get<IAvailableScalesProvider>().GetAvailableScales());

            var factory = host.Get<IPluUsbScannerFactory>();
            // Settings.Instance is shared, so these values persist beyond this test. The factory
            // returns null while the keyboard is switched off, and again when the configured ID is
            // not in MELVANIA_USB_DEVICES. It creates a scanner only when both conditions are met.
            Settings.Instance.PLUKeyboard = "KB1";
            Settings.Instance.IsUsedPLUKeyboard = false;
            Environment.SetEnvironmentVariable("MELVANIA_USB_DEVICES", "KB0;KB1");
            try
            {
                Assert.Null(factory.TryCreate());
                Settings.Instance.IsUsedPLUKeyboard = true;
                Settings.Instance.PLUKeyboard = "KB9";
                Assert.Null(factory.TryCreate());
                Settings.Instance.PLUKeyboard = "KB1";
                var scanner = factory.TryCreate();
                var received = new List<string>();
                scanner.BarcodeReaded += (s, barcode) => received.Add(barcode);
                scanner.KeyPressed += (s, key) => received.Add("key " + key);
                // The opened device is taken from USBScanner.Opened so the test can push input
                // into it. The thirteen-digit input must arrive as a barcode and the single digit
                // as a key press.
                var device = USBScanner.Opened.Single(o => o.Device.ID == "KB1");
                device.Receive("4600000000001");
                device.Receive("7");
                ((IDisposable)scanner).Dispose();
                Assert.Equal(new[] { "4600000000001", "key 7" }, received);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MELVANIA_USB_DEVICES", null);
            }
        }

        [Fact]
        public void UiLanguageFollowsTheSettingForEnglishAndRussianOnly() => UiThread.Run(() =>
        {
            // The culture is saved because ChangeLanguage and ApplyUiCulture change the current
            // thread and also the process-wide default cultures.
            var before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                using var splash = new SplashScreen();
                var texts = splash.Controls.Cast<System.Windows.Forms.Control>().Select(c => c.Text).ToList();
                Settings.Instance.Language = "English";
                Utils.ChangeLanguage(splash);
                Assert.Equal(("en-US", "en-US"), (Thread.CurrentThread.CurrentUICulture.Name, CultureInfo.DefaultThreadCurrentUICulture.Name));
                // Switching to English leaves the splash screen's control texts as they were.
                Assert.Equal(texts, splash.Controls.Cast<System.Windows.Forms.Control>().Select(c => c.Text));
                Settings.Instance.Language = "Russian";
                Utils.ApplyUiCulture();
                Assert.Equal("ru-RU", Thread.CurrentThread.CurrentCulture.Name);
                // A language other than English or Russian falls back to Russian.
                Settings.Instance.Language = "German";
                Utils.ApplyUiCulture();
                Assert.Equal("ru-RU", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = before;
                // Clearing the defaults keeps threads created later from starting in the culture
                // set here.
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = null;
            }
            return Task.CompletedTask;
        });

        [Fact]
        public void TheTreeMapsToPackingListPalletsAndBoxesWithoutEmptyOnes()
        {
            using var host = new TestHost();
            // Builds a box holding the given number of portions, each of 2 kg of the same product.
            AggregationBoxDto Box(string tpic, int portions) => new AggregationBoxDto { Tpic = tpic,
                Portions = Enumerable.Range(0, portions).Select(i => new AggregationPortionDto { Name = "Сыр", NetWeight = 2m }).ToList() };
            var tree = new OpenAggregationTreeDto { Pallets =
            {
                new AggregationPalletDto { Tpic = "P1", Boxes = { Box("B1", 2), Box("B2", 0) } },
                new AggregationPalletDto { Tpic = "P2", Boxes = { Box("B3", 0) } },
                new AggregationPalletDto { Tpic = "P3", Boxes = null },
            } };
            var mapper = host.Get<IWorkStatusPrintMapper>();

            var pallet = (SimplePackingDesktop.Controls.PackingList.PackingListPallet)mapper.MapPallets(tree, null).Single();
            // Only P1 is mapped. B2 is empty, P2 holds only an empty box, and P3 has no box list
            // at all. P1 counts just B1, giving 1 box, 2 portions and 2 × 2 = 4 kg.
            Assert.Equal(("P1", 1, 2, 4m, "Сыр"), (pallet.Tpic, pallet.BoxCount, pallet.PortionCount, pallet.NetWeight, pallet.ProductName));
            Assert.Equal(new[] { "B1" }, mapper.MapBoxes(tree, null).Cast<SimplePackingDesktop.Controls.PackingList.PackingListBox>().Select(b => b.Tpic));
            // A missing tree maps to an empty list rather than throwing.
            Assert.Empty(mapper.MapPallets(null, null));
        }
    }
}
