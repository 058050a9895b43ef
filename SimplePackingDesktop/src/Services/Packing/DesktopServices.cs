/*
 * Adapters that implement the operator-workplace service interfaces for the desktop app. They list
 * connected scales, print labels through a wrapped `Printer`, preview and print packing lists from
 * report templates, and turn a PLU keyboard USB device into barcode and key events. The two
 * factories work differently: the printer factory builds a new printer on every call, while the
 * scanner factory builds one only when settings enable it and the configured device is found.
 * Preview reads the packing-list settings, resolves a template file path, loads that report, binds
 * the selected items to it and shows a modal dialog. Print resolves the current project and
 * aggregation tree, then hands the slip over to `AggregationPackingListPrinter`.
 */
using DevExpress.XtraReports.UI;
using Microsoft.Extensions.Logging;
using SimplePacking.Model.Common.Services.Aggregation;
using SimplePacking.Model.Common.Services.Font;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.ProductionDate;
using SimplePacking.Model.OperatorWorkplace.Services.Packing;
using SimplePacking.Model.OperatorWorkplace.Services.PluKeyboard;
using SimplePacking.Model.OperatorWorkplace.Services.Scales;
using SimplePackingDesktop.Controls.PackingList;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melvania.ScaleLib.Scale;
using Melvania.UsbScanner;
using DevExpress.XtraPrinting;

namespace SimplePackingDesktop.Services.Packing
{
    /// <summary>
    /// Every call enumerates the scales again and maps each one to its id, as a string, and its
    /// friendly name. `ToArray` takes a snapshot, so the returned list does not change if devices
    /// come or go later.
    /// </summary>
    internal sealed class AvailableScalesProvider : IAvailableScalesProvider
    {
        public IReadOnlyList<AvailableScaleInfo> GetAvailableScales()
            => ScaleEnumerator
                .Enumerate()
                .Select(s => new AvailableScaleInfo { Id = s.Id.ToString(), DisplayName = s.GetFriendlyName() })
                .ToArray();
    }

    /// <summary>
    /// Every member forwards to one `Printer` built from the font service; this class owns that
    /// printer and disposes it.
    /// </summary>
    internal sealed class DesktopPackingLabelPrinter : IPackingLabelPrinter, IDisposable
    {
        private readonly Printer _printer;

        public DesktopPackingLabelPrinter(IFontService fontService)
        {
            _printer = new Printer(fontService);
        }

        /// <summary>
        /// Reads the last DataMatrix value kept by the wrapped `Printer`;
        /// `ClearLastDataMatrixValue` resets it on that same instance.
        /// </summary>
        public string GetLastDataMatrixValue => _printer.GetLastDataMatrixValue;
        public void ClearLastDataMatrixValue() => _printer.ClearLastDataMatrixValue();

        public bool HasOpenPdfDocument => _printer.HasOpenPdfDocument;

        public Task<string> PrintAsync(Common.Label.LabelTemplate2024 labelTemplate, int labelCount)
            => _printer.PrintAsync(labelTemplate, labelCount);

        public Task RepeatLastAsync() => _printer.RepeatLast();

        /// <summary>
        /// The PDF calls all go to the same `Printer`, so any open-document state lives there, and
        /// `HasOpenPdfDocument` reports it.
        /// </summary>
        public Task StartPdfDocumentAsync(Common.Label.LabelTemplate2024 labelTemplate)
            => _printer.StartPdfDocumentAsync(labelTemplate);

        public Task PrintPdfPageAsync(Common.Label.LabelTemplate2024 labelTemplate, System.Drawing.Bitmap bitmap)
            => _printer.PrintPdfPageAsync(labelTemplate, bitmap);

        public Task EndPdfDocumentAsync() => _printer.EndPdfDocumentAsync();
        public Task CancelPdfDocumentAsync() => _printer.CancelPdfDocumentAsync();

        public string GetPrinterId(Common.Label.LabelTemplate2024 labelTemplate) => _printer.GetPrinterId(labelTemplate);

        public System.Drawing.Bitmap RenderLabel(Common.Label.LabelTemplate2024 labelTemplate) => _printer.RenderLabel(labelTemplate);

        public bool IsPdfPrinter(Common.Label.LabelTemplate2024 labelTemplate) => _printer.IsPdfPrinter(labelTemplate);

        /// <summary>
        /// After `Dispose` the wrapped `Printer` is disposed, so this instance must not be used
        /// again.
        /// </summary>
        public void Dispose() => _printer.Dispose();
    }

    internal sealed class DesktopPackingLabelPrinterFactory : IPackingLabelPrinterFactory
    {
        private readonly IFontService _fontService;

        public DesktopPackingLabelPrinterFactory(IFontService fontService)
        {
            _fontService = fontService;
        }

        /// <summary>
        /// Each call returns a new printer owning its own `Printer` but sharing the font service.
        /// The object also implements `IDisposable`, so the caller disposes it when done.
        /// </summary>
        public IPackingLabelPrinter Create()
            => new DesktopPackingLabelPrinter(_fontService);
    }

    /// <summary>
    /// Both preview methods follow the same steps and differ only in which template getter they use
    /// and in the message for an empty selection.
    /// </summary>
    internal sealed class DesktopPackingListPreviewService : IPackingListPreviewService
    {
        private readonly IPackingListSettingsProvider _settingsProvider;
        private readonly IProductionDateProvider _productionDateProvider;

        public DesktopPackingListPreviewService(
            IPackingListSettingsProvider settingsProvider,
            IProductionDateProvider productionDateProvider)
        {
            _settingsProvider = settingsProvider;
            _productionDateProvider = productionDateProvider;
        }

        public void PreviewPallets(IReadOnlyList<object> pallets, Common.Project project)
        {
            // A null or empty selection throws before anything is loaded, so the dialog never
            // opens without data.
            if (pallets == null || pallets.Count == 0)
                throw new InvalidOperationException("Паллета не выбрана");

            // The async settings load is awaited synchronously with no cancellation, so the
            // calling thread blocks until the settings arrive.
            var settings = _settingsProvider.GetAsync(CancellationToken.None).GetAwaiter().GetResult();
            // The template is always taken for `PackingMode.AggregationTree`, whatever mode the
            // caller is in.
            var template = settings.GetPalletTemplate(PackingMode.AggregationTree);
            if (string.IsNullOrWhiteSpace(template))
                throw new InvalidOperationException("Шаблон не задан. Откройте Настройки → Упаковочные листы.");

            // A blank setting and a missing file are checked separately, so the user sees which of
            // the two is wrong.
            if (!File.Exists(template))
                throw new InvalidOperationException("Файл шаблона не найден");

            // The report is loaded from the `.repx` path and disposed, together with the print
            // tool, when the method exits.
            using var report = XtraReport.FromFile(template, true);
            report.DataSource = pallets;
            // Date and time fields are applied only after the data source is bound, using the
            // project and the production date provider.
            PackingListReportHelper.ApplyReportDateTime(report, project, _productionDateProvider);

            using var printTool = new ReportPrintTool(report, false);
            // The preview dialog is modal, so this returns only after the user closes it; both
            // `using` objects are disposed after that.
            printTool.ShowPreviewDialog();
        }

        public void PreviewBoxes(IReadOnlyList<object> boxes, Common.Project project)
        {
            if (boxes == null || boxes.Count == 0)
                throw new InvalidOperationException("Ящик не выбран");

            var settings = _settingsProvider.GetAsync(CancellationToken.None).GetAwaiter().GetResult();
            var template = settings.GetBoxTemplate(PackingMode.AggregationTree);
            if (string.IsNullOrWhiteSpace(template))
                throw new InvalidOperationException("Шаблон не задан. Откройте Настройки → Упаковочные листы.");

            if (!File.Exists(template))
                throw new InvalidOperationException("Файл шаблона не найден");

            using var report = XtraReport.FromFile(template, true);
            report.DataSource = boxes;
            PackingListReportHelper.ApplyReportDateTime(report, project, _productionDateProvider);

            using var printTool = new ReportPrintTool(report, false);
            printTool.ShowPreviewDialog();
        }
    }

    /// <summary>
    /// If no project is current, both methods return without printing. Otherwise they load the
    /// settings and the aggregation tree for the mode and pass them, with the original mode, to
    /// `AggregationPackingListPrinter`.
    /// </summary>
    internal sealed class DesktopPackingListPrintService : IPackingListPrintService
    {
        private readonly IAggregationService _aggregationService;
        private readonly ICurrentProjectService _currentProjectService;
        private readonly IProductionDateProvider _productionDateProvider;
        private readonly IPackingListSettingsProvider _packingListSettingsProvider;

        public DesktopPackingListPrintService(
            IAggregationService aggregationService,
            ICurrentProjectService currentProjectService,
            IProductionDateProvider productionDateProvider,
            IPackingListSettingsProvider packingListSettingsProvider)
        {
            _aggregationService = aggregationService;
            _currentProjectService = currentProjectService;
            _productionDateProvider = productionDateProvider;
            _packingListSettingsProvider = packingListSettingsProvider;
        }

        public async Task TryPrintCurrentBoxSlipAsync(PackingMode mode, CancellationToken cancellationToken)
        {
            var project = _currentProjectService.Project;
            if (project is null)
                return;

            // Settings are loaded before the tree, and both loads take the token; cancelling
            // throws before any printing starts.
            var settings = await _packingListSettingsProvider.GetAsync(cancellationToken);
            // The packing mode is converted with `ToAggregationMode` so the aggregation service
            // gets its own enum.
            var tree = await _aggregationService.GetTreeDtoAsync(mode.ToAggregationMode(), cancellationToken);

            AggregationPackingListPrinter.TryPrintBoxSlip(tree, project, _productionDateProvider, settings, mode);
        }

        public async Task TryPrintCurrentPalletSlipAsync(PackingMode mode, CancellationToken cancellationToken)
        {
            var project = _currentProjectService.Project;
            if (project is null)
                return;

            var settings = await _packingListSettingsProvider.GetAsync(cancellationToken);
            var tree = await _aggregationService.GetTreeDtoAsync(mode.ToAggregationMode(), cancellationToken);

            AggregationPackingListPrinter.TryPrintPalletSlip(tree, project, _productionDateProvider, settings, mode);
        }
    }

    /// <summary>
    /// Subscribes to the USB scanner when constructed and raises the barcode text and key
    /// characters again, with this wrapper as sender. It owns the scanner it is given.
    /// </summary>
    internal sealed class DesktopPluUsbScanner : IPluUsbScanner, IDisposable
    {
        private readonly USBScanner _usbScanner;

        public event EventHandler<string> BarcodeReaded;
        public event EventHandler<char> KeyPressed;

        public DesktopPluUsbScanner(USBScanner usbScanner)
        {
            _usbScanner = usbScanner;
            _usbScanner.OnReadBarcode += OnReadBarcode;
            _usbScanner.OnKeyPress += OnKeyPress;
        }

        /// <summary>
        /// The handlers are removed before the scanner is disposed, so no event reaches subscribers
        /// once disposal has begun.
        /// </summary>
        public void Dispose()
        {
            _usbScanner.OnReadBarcode -= OnReadBarcode;
            _usbScanner.OnKeyPress -= OnKeyPress;
            _usbScanner.Dispose();
        }

        private void OnReadBarcode(object sender, ScannerEventArgs args)
        {
            BarcodeReaded?.Invoke(this, args.Data);
        }

        private void OnKeyPress(object sender, char keyChar)
        {
            KeyPressed?.Invoke(this, keyChar);
        }
    }

    internal sealed class DesktopPluUsbScannerFactory : IPluUsbScannerFactory
    {
        private readonly ILogger<DesktopPluUsbScannerFactory> _logger;

        public DesktopPluUsbScannerFactory(ILogger<DesktopPluUsbScannerFactory> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns null in three cases: the PLU keyboard is disabled, no USB device has the
        /// configured id, or any exception is thrown (which is logged). Example: the keyboard is
        /// enabled but the saved device is unplugged, so `FirstOrDefault` finds nothing and the
        /// method returns null.
        /// </summary>
        public IPluUsbScanner TryCreate()
        {
            try
            {
                if (!Settings.Instance.IsUsedPLUKeyboard)
                    return null;

                var item = USBScanner.GetUSBDevices().FirstOrDefault(x => x.ID == Settings.Instance.PLUKeyboard);
                if (item is null)
                    return null;

                // Ownership of the new `USBScanner` passes to the wrapper, which disposes it.
                return new DesktopPluUsbScanner(new USBScanner(item));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create PLU keyboard USB scanner");
                return null;
            }
        }
    }
}
