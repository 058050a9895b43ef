/*
 * Edits the exchange mode and directory. RunAsync loads the stored ExchangeSettings into the view
 * and shows it. Apply writes a new settings object built from the view and then closes the dialog.
 */
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Presenter.Base;
using SimplePacking.View.OperatorWorkplace.Settings;

namespace SimplePacking.Presenter.OperatorWorkplace.Settings;

/// <summary>
/// Keeps the exchange mode and directory in the ExchangeSettings the runner reads.
/// </summary>
internal class ExchangeSettingsPresenter : PresenterBase, IExchangeSettingsPresenter
{
    private readonly IExchangeSettingsView _view;
    private readonly ISettingsService _settingsService;

    public ExchangeSettingsPresenter(IExchangeSettingsView view, ISettingsService settingsService)
        : base(view)
    {
        _view = view;
        _settingsService = settingsService;
        _view.Apply += OnApply;
    }

    public override async Task RunAsync()
    {
        var settings = (await _settingsService.GetSettingsAsync<ExchangeSettings>()).Value;
        // Any mode other than FlashDrive unchecks the flash-drive option, and saving then stores
        // FileSystem.
        _view.IsFlashDriveExchange = settings.Mode == ExchangeMode.FlashDrive;
        _view.ExchangeDirectory = settings.ExchangeDirectory;
        await _view.ShowAsync();
    }

    private async void OnApply(object? sender, EventArgs e)
    {
        // The whole settings object is replaced, and its fields come only from the view.
        await _settingsService.PutSettingsAsync(new ExchangeSettings
        {
            Mode = _view.IsFlashDriveExchange ? ExchangeMode.FlashDrive : ExchangeMode.FileSystem,
            ExchangeDirectory = _view.ExchangeDirectory?.Trim()
        });
        // The dialog closes only after the put has been awaited.
        _view.Close();
    }
}
