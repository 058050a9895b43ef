/*
 * Runs one data exchange for the operator workplace while holding an exchange guard, so runs
 * started through RunAsync do not overlap, and turns the outcome into an ExchangeRunResult.
 * RunAsync takes the guard and delegates to RunGuardedAsync. RunGuardedAsync calls ExecuteAsync
 * and, when the run completed, stores the completion time in AutoExchangeSettings. The private
 * helpers trim unclosed-aggregation counts to the levels the project enables, refresh marking
 * codes from an exchange source, and gather the errors of several results. User prompts and
 * messages go only through the IExchangeInteraction passed in.
 */
using FluentResults;
using Microsoft.Extensions.Logging;
using SimplePacking.Model.Common.Services.Aggregation;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.HonestSign;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.OperatorWorkplace.Services.ForProject;
using SimplePacking.Model.OperatorWorkplace.Services.ProductionTasks;
using SimplePacking.Model.OperatorWorkplace.Services.Signing;

namespace SimplePacking.Presenter.OperatorWorkplace.Exchange;

/// <summary>
/// Executes a data exchange under the exchange guard and translates the result into
/// <see cref="ExchangeRunResult"/>. All user interaction goes
/// through <see cref="IExchangeInteraction"/>.
/// </summary>
public partial class ExchangeRunner
{
    private readonly ISettingsService _settingsService;
    private readonly ISpbProjectProviderService _spbProjectProviderService;
    private readonly IFlashDriveExchangeService _flashDriveExchangeService;
    private readonly IFileSystemExchangeService _fileSystemExchangeService;
    private readonly IDeviceCodeProvider _deviceCodeProvider;
    private readonly IMarkingCodesService _markingCodesService;
    private readonly IAggregationService _aggregationService;
    private readonly IProductionTaskExchangeService _productionTaskExchangeService;
    /// <summary>
    /// Shared gate for exchange runs. TryBegin and End must be paired, which RunAsync does by
    /// releasing only a guard it actually took.
    /// </summary>
    private readonly IExchangeGuard _guard;
    private readonly ILogger<ExchangeRunner> _logger;

    public ExchangeRunner(
        ISettingsService settingsService,
        ISpbProjectProviderService spbProjectProviderService,
        IFlashDriveExchangeService flashDriveExchangeService,
        IFileSystemExchangeService fileSystemExchangeService,
        IDeviceCodeProvider deviceCodeProvider,
        IMarkingCodesService markingCodesService,
        IAggregationService aggregationService,
        IProductionTaskExchangeService productionTaskExchangeService,
        IExchangeGuard guard,
        ILogger<ExchangeRunner> logger)
    {
        _settingsService = settingsService;
        _spbProjectProviderService = spbProjectProviderService;
        _flashDriveExchangeService = flashDriveExchangeService;
        _fileSystemExchangeService = fileSystemExchangeService;
        _deviceCodeProvider = deviceCodeProvider;
        _markingCodesService = markingCodesService;
        _aggregationService = aggregationService;
        _productionTaskExchangeService = productionTaskExchangeService;
        _guard = guard;
        _logger = logger;
    }

    public async Task<ExchangeRunResult> RunAsync(IExchangeInteraction interaction, CancellationToken cancellationToken)
    {
        // When another run already holds the guard, this returns a Skipped result at once instead
        // of waiting. The guard is not released on this path because it was never taken.
        if (!_guard.TryBegin())
        {
            _logger.LogInformation("Exchange skipped: another exchange is already in progress");
            return ExchangeRunResult.Skipped(ExchangeSkipReason.AlreadyInProgress);
        }

        try
        {
            return await RunGuardedAsync(interaction, cancellationToken);
        }
        finally
        {
            // Releasing in finally frees the guard even when the run throws or is cancelled, so
            // later exchanges are not skipped forever.
            _guard.End();
        }
    }

    /// <summary>
    /// Interaction-variant of the exchange, called without the guard.
    /// On success updates LastExchangeUtc with the completion time.
    /// </summary>
    public async Task<ExchangeRunResult> RunGuardedAsync(
        IExchangeInteraction interaction, CancellationToken cancellationToken)
    {
        var result = await ExecuteAsync(interaction, cancellationToken);
        // The stored time changes only for a Completed status that carries a timestamp. Any other
        // result leaves the previous LastExchangeUtc in place.
        if (result.Status == ExchangeRunStatus.Completed && result.CompletedAtUtc.HasValue)
        {
            await UpdateLastExchangeUtc(result.CompletedAtUtc);
        }

        return result;
    }

    private async Task UpdateLastExchangeUtc(DateTime? utc)
    {
        // This is a read-modify-write of the whole settings object. It uses CancellationToken.None
        // so the run's token cannot abandon the save halfway. A failed read throws when Value is
        // accessed.
        var settingsResult = await _settingsService.GetSettingsAsync<AutoExchangeSettings>(CancellationToken.None);
        var settings = settingsResult.Value;
        settings.LastExchangeUtc = utc;
        await _settingsService.PutSettingsAsync(settings, CancellationToken.None);
    }

    /// <summary>
    /// Mutates the passed info in place instead of returning a copy, zeroing the counts for
    /// aggregation levels the project turns off. For example, with boxes disabled and containers
    /// enabled, 3 boxes and 2 pallets become 0 boxes and 2 pallets.
    /// </summary>
    private async Task ApplyUnclosedLevelGateAsync(
        UnclosedAggregationInfo info, CancellationToken cancellationToken)
    {
        var projectResult = await _spbProjectProviderService.GetSpbProjectAsync(cancellationToken);
        if (projectResult.IsFailed)
        {
            // Fail-safe: without the project the prompt keeps counting every
            // unclosed object, so nothing is hidden on error.
            _logger.LogWarning("Unclosed aggregation gate: project not available ({Reasons}), " +
                               "counting all unclosed objects (fail-safe)",
                string.Join("; ", projectResult.Errors));
            return;
        }

        var projectSettings = projectResult.Value.Project.ProjectSettings;
        var boxEnabled = projectSettings.BoxEnabled;
        var containerEnabled = projectSettings.ContainerEnabled;

        if (!boxEnabled)
        {
            info.UnclosedBoxesCount = 0;
        }

        if (!containerEnabled)
        {
            info.UnclosedPalletsCount = 0;
        }

        _logger.LogInformation(
            "Unclosed aggregation gate: boxEnabled={BoxEnabled}, containerEnabled={ContainerEnabled}, " +
            "effective unclosed boxes={Boxes}, pallets={Pallets}",
            boxEnabled, containerEnabled,
            info.UnclosedBoxesCount, info.UnclosedPalletsCount);
    }

    /// <summary>
    /// Expired codes are deleted before fetching, so that cleanup runs even when the fetch or the
    /// write then fails. Errors from either step are passed on unchanged as a failed result of the
    /// same type.
    /// </summary>
    private async Task<Result<WriteMarkingCodesResult>> LoadMarkingCodesAsync(
        IExchangeService exchangeService,
        string deviceCode,
        CancellationToken cancellationToken)
    {
        await _markingCodesService.DeleteExpiredCodesAsync(cancellationToken);

        var codesResult = await exchangeService.GetMarkingCodesAsync(deviceCode, cancellationToken);
        if (codesResult.IsFailed)
        {
            return Result.Fail<WriteMarkingCodesResult>(codesResult.Errors);
        }

        var writeResult = await _markingCodesService.WriteCodes(codesResult.Value, cancellationToken);
        if (writeResult.IsSuccess)
        {
            return writeResult;
        }

        return Result.Fail<WriteMarkingCodesResult>(writeResult.Errors);
    }

    /// <summary>
    /// Collects the errors of every failed result into one flat list.
    /// </summary>
    private static IEnumerable<IError> FailedErrors(params IResultBase?[] results)
        => results.Where(r => r != null && r.IsFailed).SelectMany(r => r!.Errors).ToList();
}
