/*
 * Runs one exchange while the view is disabled. It first checks unclosed aggregation and asks the
 * user to confirm, then opens a flash-drive or directory channel from the settings. Under the busy
 * indicator it exports statistics, exchanges production tasks and loads marking codes. The outcome
 * is returned as an ExchangeRunResult, and every failure is logged and shown.
 */
using FluentResults;
using Microsoft.Extensions.Logging;
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Presenter.OperatorWorkplace.ErrorHandling;
using SimplePacking.View.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.Exchange;

public partial class ExchangeRunner
{
    /// <summary>
    /// With the view disabled: the unclosed-level gate, the channel from the settings, then under
    /// the busy indicator the statistics, the production tasks and the marking codes. Every
    /// failure is shown through ErrorTranslator.
    /// </summary>
    private async Task<ExchangeRunResult> ExecuteAsync(IExchangeInteraction interaction, CancellationToken cancellationToken)
    {
        // Disposing this re-enables the view on every return path below.
        using (interaction.DisableView())
        {
            var unclosed = await _aggregationService.GetUnclosedAggregationInfoAsync(cancellationToken);
            await ApplyUnclosedLevelGateAsync(unclosed, cancellationToken);
            // Confirmation is asked only when at least one pallet or box is unclosed; with both
            // counts at zero the run continues without a prompt.
            if ((unclosed.UnclosedPalletsCount > 0 || unclosed.UnclosedBoxesCount > 0)
                && !interaction.ConfirmUnclosedAggregation(unclosed))
            {
                return ExchangeRunResult.Skipped(ExchangeSkipReason.UnclosedAggregation);
            }

            // .Value is read without checking IsFailed, so this line relies on the settings call
            // succeeding.
            var settings = (await _settingsService.GetSettingsAsync<ExchangeSettings>(cancellationToken)).Value;
            Result<IExchangeService> channel;
            if (settings.Mode == ExchangeMode.FlashDrive)
            {
                var directory = await interaction.PickFlashDriveDirectoryAsync(cancellationToken);
                // A null directory means the user dismissed the picker, which is reported as
                // Cancelled rather than Failed.
                if (directory == null)
                {
                    return ExchangeRunResult.Cancelled();
                }

                channel = _flashDriveExchangeService.GetExchangeService(directory);
            }
            else
            {
                channel = _fileSystemExchangeService.GetExchangeService(settings.ExchangeDirectory);
            }

            if (channel.IsFailed)
            {
                // No statistics were exported yet, so cleanup is reported as false.
                return Fail(interaction, channel.Errors, false);
            }

            var deviceCode = await _deviceCodeProvider.GetDevideCodeAsync(cancellationToken);
            Result<bool> statisticsResult;
            Result tasksResult;
            Result<WriteMarkingCodesResult> codesResult;
            using (var awaiter = interaction.Await())
            using (var token = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, awaiter.CancellationToken))
            {
                // The three steps run one after another and each result is kept, so a failed step
                // does not skip the next one; all errors are collected afterwards.
                statisticsResult = await _aggregationService.ExportStatisticsAsync(channel.Value.GetStatisticsFile(deviceCode), token.Token);
                tasksResult = await _productionTaskExchangeService.ExchangeAsync(channel.Value, deviceCode, token.Token);
                codesResult = await LoadMarkingCodesAsync(channel.Value, deviceCode, token.Token);
            }

            // Cleanup counts only if the statistics export succeeded and returned true. A failed
            // export counts as false even if later steps succeed.
            var cleanedUp = statisticsResult.IsSuccess && statisticsResult.Value;
            var errors = FailedErrors(statisticsResult, tasksResult, codesResult).ToList();
            if (errors.Count > 0)
            {
                return Fail(interaction, errors, cleanedUp);
            }

            // Reached only with no errors, so codesResult.Value is available; AddedCodes fills the
            // placeholder in the completion text.
            interaction.ShowMessage(new MessageInfo(string.Format(Resource.Exchange_Completed, codesResult.Value.AddedCodes),
                Resource.Exchange, MessageType.Information));
            return ExchangeRunResult.Completed(DateTime.UtcNow, cleanedUp);
        }
    }

    /// <summary>
    /// Logs all messages as one "; "-joined warning, then shows each error in its own dialog, so
    /// three errors produce three dialogs.
    /// </summary>
    private ExchangeRunResult Fail(IExchangeInteraction interaction, IReadOnlyList<IError> errors, bool cleanedUp)
    {
        _logger.LogWarning("Exchange failed: {Errors}", string.Join("; ", errors.Select(e => e.Message)));
        foreach (var error in errors)
        {
            interaction.ShowError(ErrorTranslator.Translate(error));
        }

        return ExchangeRunResult.Failed(cleanedUp);
    }
}
