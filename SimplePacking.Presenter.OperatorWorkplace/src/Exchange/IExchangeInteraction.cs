using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;

namespace SimplePacking.Presenter.OperatorWorkplace.Exchange;

/// <summary>
/// Abstraction over all user interaction produced by an exchange run. Lets the
/// same exchange logic run interactively (where the user is asked) and silently
/// (where a decision is resolved to its silent default).
/// </summary>
public interface IExchangeInteraction
{
    /// <summary>
    /// Disables user input for the duration of the call; dispose the result to
    /// restore it. A silent implementation returns a no-op disposable.
    /// </summary>
    IDisposable DisableView();

    /// <summary>
    /// Shows a busy indicator for a long-running backend operation; dispose the
    /// result to hide it. A silent implementation returns a no-op disposable.
    /// </summary>
    IAwait Await();

    /// <summary>
    /// Asks the user whether to continue despite the unclosed aggregations.
    /// Returns <c>true</c> to continue; silent implementations silently do not
    /// continue.
    /// </summary>
    bool ConfirmUnclosedAggregation(UnclosedAggregationInfo info);

    /// <summary>
    /// Asks the user to pick the directory of the flash drive. Returns
    /// <c>null</c> when the user cancels.
    /// </summary>
    Task<string?> PickFlashDriveDirectoryAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Shows an informational message to the user.
    /// </summary>
    void ShowMessage(MessageInfo messageInfo);

    /// <summary>
    /// Shows an error message to the user.
    /// </summary>
    void ShowError(ErrorInfo errorInfo);
}
