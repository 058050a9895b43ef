/*
 * Contract for a project settings form whose properties carry the project name, marking and
 * parsing switches, label copy counts and barcode field positions and lengths. It raises events
 * when settings are applied, when the box, pallet or barcode-parsing checkboxes change, and when
 * the view closes.
 */
using SimplePacking.View.Base;
using System;

namespace SimplePacking.View.Editor.Settings
{
    public interface IProjectSettingsView : IViewAsync
    {
        event EventHandler<EventArgs> ApplySettings;
        event EventHandler<EventArgs> BoxesMarkCheckedChanged;
        event EventHandler<EventArgs> PalletesMarkCheckedChanged;
        event EventHandler<EventArgs> ParseBarcodeCheckedChanged;
        event EventHandler<EventArgs> CloseView;

        string ProjectName { get; set; }
        bool OperatorSelection { get; set; }
        bool BoxesMark { get; set; }
        bool PalletesMark { get; set; }
        bool ParseBarcode { get; set; }
        int PortionLabelCopies { get; set; }
        int BoxLabelCopies { get; set; }
        int PalleteLabelCopies { get; set; }
        /// <summary>
        /// Position and length pairs for the product code and weight, plus DigitCountAfterComa, are
        /// plain integers with no range rule stated here.
        /// </summary>
        int ProductCodePosition { get; set; }
        int ProductCodeLength { get; set; }
        int WeightPosition { get; set; }
        int WeightLength { get; set; }
        int DigitCountAfterComa { get; set; }
        /// <summary>
        /// Group enable flags are separate from the matching mark and parse values, so a listener
        /// can set them on its own.
        /// </summary>
        bool BoxGroupIsEnabled { get; set; }
        bool PalleteGroupIsEnabled { get; set; }
        bool ParceBarcodeGroupIsEnabled { get; set; }
    }
}
