using SimplePacking.View.Base;

namespace SimplePacking.View.OperatorWorkplace.Exchange
{
    /// <summary>
    /// The exchange window.
    /// </summary>
    public interface IExchangeView : IViewAsync
    {
        event EventHandler Settings;
        event EventHandler Sync;

        void ShowLastExchange(DateTime? lastExchangeUtc);
        bool AskConfirmation(string message, string title);
    }
}

namespace SimplePacking.View.OperatorWorkplace.Settings
{
    /// <summary>
    /// The exchange settings dialog: exchange through a flash drive or through a directory.
    /// </summary>
    public interface IExchangeSettingsView : IViewAsync
    {
        event EventHandler Apply;

        bool IsFlashDriveExchange { get; set; }
        string ExchangeDirectory { get; set; }
    }
}

namespace SimplePacking.View.OperatorWorkplace.ValidationByBarcodeScanner
{
    public enum ValidationByBarcodeScannerEnum
    {
        Cancelled,
        Validated
    }
}
