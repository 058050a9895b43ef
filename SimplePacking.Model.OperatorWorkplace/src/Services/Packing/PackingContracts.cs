/*
 * Declares the packing modes and the contracts for printing labels and packing lists. A label
 * printer comes from its factory. PDF output goes through a start, page, and then end-or-cancel
 * sequence, and HasOpenPdfDocument tells whether a document is open. The work-status mapper turns
 * an aggregation tree into pallet and box objects that the preview service takes with the project.
 * PackingListSettings holds the template for each mode and the modes whose slips are printed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Common.Label;
using SimplePacking.Model.Common.Services.Aggregation.Models;

namespace SimplePacking.Model.OperatorWorkplace.Services.Packing
{
    public enum PackingMode
    {
        Single,
        Group,
        AggregationTree
    }

    public static class PackingModeExtensions
    {
        /// <summary>
        /// A plain cast keeps the numeric value: Single 0, Group 1, AggregationTree 2. It maps
        /// correctly only while AggregationPackingMode keeps matching values, so reordering either
        /// enum changes the mapping.
        /// </summary>
        public static AggregationPackingMode ToAggregationMode(this PackingMode mode) => (AggregationPackingMode)mode;
    }

    /// <summary>
    /// A label printer; the factory's caller owns it.
    /// </summary>
    public interface IPackingLabelPrinter
    {
        string GetLastDataMatrixValue { get; }
        void ClearLastDataMatrixValue();
        bool HasOpenPdfDocument { get; }
        Task<string> PrintAsync(LabelTemplate2024 labelTemplate, int labelCount);
        Task RepeatLastAsync();
        Task StartPdfDocumentAsync(LabelTemplate2024 labelTemplate);
        Task PrintPdfPageAsync(LabelTemplate2024 labelTemplate, Bitmap bitmap);
        Task EndPdfDocumentAsync();
        Task CancelPdfDocumentAsync();
        string GetPrinterId(LabelTemplate2024 labelTemplate);
        Bitmap RenderLabel(LabelTemplate2024 labelTemplate);
        bool IsPdfPrinter(LabelTemplate2024 labelTemplate);
    }

    public interface IPackingLabelPrinterFactory
    {
        IPackingLabelPrinter Create();
    }

    public interface IPackingListPreviewService
    {
        void PreviewPallets(IReadOnlyList<object> pallets, global::Common.Project project);
        void PreviewBoxes(IReadOnlyList<object> boxes, global::Common.Project project);
    }

    public interface IPackingListPrintService
    {
        Task TryPrintCurrentBoxSlipAsync(PackingMode mode, CancellationToken cancellationToken);
        Task TryPrintCurrentPalletSlipAsync(PackingMode mode, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Maps the aggregation tree to the packing list's pallets and boxes.
    /// </summary>
    public interface IWorkStatusPrintMapper
    {
        IReadOnlyList<object> MapPallets(OpenAggregationTreeDto tree, global::Common.Project project);
        IReadOnlyList<object> MapBoxes(OpenAggregationTreeDto tree, global::Common.Project project);
    }

    public interface IPackingListSettingsProvider
    {
        Task<PackingListSettings> GetAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Packing list templates (.repx files) per packing mode, and where slips are printed.
    /// </summary>
    public class PackingListSettings
    {
        public Dictionary<PackingMode, string> BoxTemplates { get; set; } = new Dictionary<PackingMode, string>();
        public Dictionary<PackingMode, string> PalletTemplates { get; set; } = new Dictionary<PackingMode, string>();

        /// <summary>
        /// Modes whose box or pallet slip is printed when the box or pallet is closed.
        /// </summary>
        public List<PackingMode> PrintBoxSlipModes { get; set; } = new List<PackingMode>();
        public List<PackingMode> PrintPalletSlipModes { get; set; } = new List<PackingMode>();

        /// <summary>
        /// A mode with no template gives null rather than throwing.
        /// </summary>
        public string GetBoxTemplate(PackingMode mode) => BoxTemplates.TryGetValue(mode, out var template) ? template : null;
        public string GetPalletTemplate(PackingMode mode) => PalletTemplates.TryGetValue(mode, out var template) ? template : null;
    }
}
