/*
 * Implements the exchange prompts on top of IExchangeView. Disabling input, the busy indicator,
 * confirmations and messages are forwarded to the view. The flash-drive folder comes from a
 * directory picker presenter.
 */
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Presenter.Base;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;
using SimplePacking.View.OperatorWorkplace.Exchange;

namespace SimplePacking.Presenter.OperatorWorkplace.Exchange;

/// <summary>
/// Interactive exchange interaction over an <see cref="IExchangeView"/>.
/// </summary>
public class ViewExchangeInteraction : IExchangeInteraction
{
    private readonly IExchangeView _view;
    private readonly IFilePickerPresenterFactory _filePickerPresenterFactory;

    public ViewExchangeInteraction(IExchangeView view, IFilePickerPresenterFactory filePickerPresenterFactory)
    {
        _view = view;
        _filePickerPresenterFactory = filePickerPresenterFactory;
    }

    /// <summary>
    /// True when the directory picker was dismissed by the user.
    /// Set by <see cref="PickFlashDriveDirectoryAsync"/>.
    /// </summary>
    public bool IsCancelled { get; private set; }

    public IDisposable DisableView() => _view.DisableView();

    public IAwait Await() => _view.Await();

    public bool ConfirmUnclosedAggregation(UnclosedAggregationInfo info)
    {
        // The pallet count fills placeholder {0} and the box count fills {1}, so the resource text
        // must keep that order.
        var message = string.Format(
            Resource.Exchange_UnclosedAggregationWarning,
            info.UnclosedPalletsCount,
            info.UnclosedBoxesCount);
        return _view.AskConfirmation(message, Resource.Exchange);
    }

    public async Task<string?> PickFlashDriveDirectoryAsync(CancellationToken cancellationToken)
    {
        // A new picker is created on each call. IsCancelled is overwritten every time, so it
        // reflects only the latest pick, and the directory is returned exactly as the picker
        // reports it.
        var picker = _filePickerPresenterFactory.CreateDirectoryBrowserPickerPresenter(null, false);
        await picker.RunAsync();
        IsCancelled = picker.IsCancelled;
        return picker.Directory;
    }

    public void ShowMessage(MessageInfo messageInfo)
    {
        _view.ShowMessage(messageInfo);
    }

    public void ShowError(ErrorInfo errorInfo)
    {
        _view.ShowError(errorInfo);
    }
}
