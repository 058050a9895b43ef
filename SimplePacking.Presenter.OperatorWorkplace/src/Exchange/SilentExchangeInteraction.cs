using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;

namespace SimplePacking.Presenter.OperatorWorkplace.Exchange;

/// <summary>
/// Exchange interaction without any UI. Used for the silent (automatic) exchange:
/// every decision resolves to its silent default, so the exchange runs to
/// completion or fails.
/// </summary>
public class SilentExchangeInteraction : IExchangeInteraction
{
    private readonly CancellationToken _cancellationToken;

    public SilentExchangeInteraction(CancellationToken cancellationToken)
    {
        _cancellationToken = cancellationToken;
    }
    /// <summary>
    /// The only channel for errors in silent mode; with no subscriber they go nowhere.
    /// </summary>
    public event Action<ErrorInfo>? ErrorReported;


    public IDisposable DisableView() => NoopDisposable.Instance;

    /// <summary>
    /// The awaiter carries the run's token so long operations can observe cancellation of the
    /// automatic exchange.
    /// </summary>
    public IAwait Await() => new SilentAwaiter(_cancellationToken);

    /// <summary>
    /// Always false: a silent run never continues past unclosed aggregations without an operator.
    /// </summary>
    public bool ConfirmUnclosedAggregation(UnclosedAggregationInfo info) => false;

    /// <summary>
    /// Always null, the same answer a cancelled picker gives.
    /// </summary>
    public Task<string?> PickFlashDriveDirectoryAsync(CancellationToken cancellationToken) => Task.FromResult<string?>(null);

    public void ShowMessage(MessageInfo messageInfo)
    {
        // Silent: informational messages are not shown.
    }

    public void ShowError(ErrorInfo errorInfo)
    {
        ErrorReported?.Invoke(errorInfo);
    }

    private sealed class NoopDisposable : IDisposable
    {
        public static readonly NoopDisposable Instance = new NoopDisposable();

        public void Dispose()
        {
        }
    }

    private sealed class SilentAwaiter : IAwait
    {
        public SilentAwaiter(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public CancellationToken CancellationToken { get; }

        public void Dispose()
        {
        }
    }
}
