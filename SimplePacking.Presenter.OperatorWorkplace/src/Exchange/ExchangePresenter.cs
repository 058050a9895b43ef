/*
 * Drives the manual exchange screen. On the view's Sync event it runs ExchangeRunner with a fresh
 * ViewExchangeInteraction and reports the outcome back to the view. On the Settings event it opens
 * the exchange settings presenter. RunAsync first shows the last stored exchange time and then
 * displays the view. IsCancelled and AggregationWasCleanedUp expose the latest run's outcome to
 * whoever opened this presenter.
 */
using Microsoft.Extensions.Logging;
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.OperatorWorkplace.Settings;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;
using SimplePacking.View.OperatorWorkplace.Exchange;

namespace SimplePacking.Presenter.OperatorWorkplace.Exchange;

internal class ExchangePresenter : IExchangePresenter
{
    private readonly IExchangeView _view;
    private readonly IPresentersFactory _presentersFactory;
    private readonly IFilePickerPresenterFactory _filePickerPresenterFactory;
    private readonly ExchangeRunner _runner;
    private readonly ISettingsService _settingsService;
    private readonly ILogger<ExchangePresenter> _logger;

    /// <summary>
    /// Canceled by the user during the run (e.g. dismissed the flash-drive picker).
    /// A run that ended with this flag should not look like a successful synchronization.
    /// </summary>
    public bool IsCancelled { get; private set; }

    /// <summary>
    /// Обнаруженные открытые агрегации были закрыты в ходе синхронизации.
    /// </summary>
    public bool AggregationWasCleanedUp { get; private set; }

    public ExchangePresenter(
        IExchangeView exchangeView,
        IPresentersFactory presentersFactory,
        IFilePickerPresenterFactory filePickerPresenterFactory,
        ExchangeRunner runner,
        ISettingsService settingsService,
        ILogger<ExchangePresenter> logger)
    {
        _view = exchangeView;
        _presentersFactory = presentersFactory;
        _filePickerPresenterFactory = filePickerPresenterFactory;
        _runner = runner;
        _settingsService = settingsService;
        _logger = logger;

        // Handlers are wired in the constructor, so Sync and Settings can fire as soon as RunAsync
        // shows the view.
        _view.Settings += SettingsAsync;
        _view.Sync += OnSync;
    }

    private void OnSync(object? sender, EventArgs e)
    {
        PerformExchangeAsync();
    }

    private async Task PerformExchangeAsync()
    {
        try
        {
            // A new interaction per run means its IsCancelled flag starts false every time and
            // does not carry over from an earlier sync.
            var interaction = new ViewExchangeInteraction(_view, _filePickerPresenterFactory);
            var result = await _runner.RunAsync(interaction, CancellationToken.None);

            // Both flags are assigned only after the runner returns. When the runner throws, the
            // catch below leaves them with their values from the previous run.
            AggregationWasCleanedUp = result.AggregationCleanedUp;
            IsCancelled = interaction.IsCancelled;

            // Only a Completed status updates the shown time, and only a skip because another
            // exchange holds the guard shows the busy warning. Any other status or skip reason
            // adds nothing from this method.
            if (result.Status == ExchangeRunStatus.Completed)
            {
                _view.ShowLastExchange(result.CompletedAtUtc);
            }
            else if (result.Status == ExchangeRunStatus.Skipped
                     && result.SkipReason == ExchangeSkipReason.AlreadyInProgress)
            {
                _view.ShowMessage(new MessageInfo(Resource.Exchange_Busy, Resource.Exchange, MessageType.Warning));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exchange failed");
            _view.ShowError(new ErrorInfo(Resource.ExchangeIsFail, Resource.Exchange, ErrorSeverity.Error));
        }
    }

    /// <summary>
    /// This is async void because it is an event handler. The catch keeps exceptions from the
    /// settings presenter from escaping the handler and logs them instead.
    /// </summary>
    private async void SettingsAsync(object? sender, EventArgs e)
    {
        try
        {
            await _presentersFactory
                .CreatePresenter<IExchangeSettingsPresenter>()
                .RunAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to open exchange settings");
        }
    }

    public async Task RunAsync()
    {
        try
        {
            // Value is read directly, so a failed settings result throws here and lands in the
            // catch, which only logs. The view is still shown afterwards.
            var settingsResult = await _settingsService.GetSettingsAsync<AutoExchangeSettings>();
            var exchangeSettings = settingsResult.Value;
            _view.ShowLastExchange(exchangeSettings.LastExchangeUtc);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load last exchange time");
        }
        
        await _view.ShowAsync();
    }
}
