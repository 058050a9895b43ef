using SimplePacking.View.Base;

namespace SimplePacking.View.OperatorWorkplace.Settings;

/// <summary>
/// The exchange settings dialog: exchange through a flash drive or through a directory.
/// </summary>
public interface IExchangeSettingsView : IViewAsync
{
    event EventHandler Apply;

    bool IsFlashDriveExchange { get; set; }
    string ExchangeDirectory { get; set; }
}
