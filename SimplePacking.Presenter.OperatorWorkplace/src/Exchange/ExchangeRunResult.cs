/*
 * Describes how one exchange run ended and keeps runs from overlapping. Each outcome is built by a
 * factory method, so only the fields that belong to that status are set. The guard is a single
 * interlocked flag: TryBegin claims it and End releases it.
 */
namespace SimplePacking.Presenter.OperatorWorkplace.Exchange;

public enum ExchangeRunStatus
{
    Completed,
    Skipped,
    Cancelled,
    Failed
}

public enum ExchangeSkipReason
{
    None,
    AlreadyInProgress,
    UnclosedAggregation
}

/// <summary>
/// The outcome of one exchange run.
/// </summary>
public class ExchangeRunResult
{
    /// <summary>
    /// Optional parameters default to no time, no skip reason and no cleanup, which the factories
    /// rely on for the fields they omit.
    /// </summary>
    private ExchangeRunResult(ExchangeRunStatus status, DateTime? completedAtUtc = null, ExchangeSkipReason skipReason = ExchangeSkipReason.None,
        bool aggregationCleanedUp = false)
    {
        Status = status;
        CompletedAtUtc = completedAtUtc;
        SkipReason = skipReason;
        AggregationCleanedUp = aggregationCleanedUp;
    }

    public ExchangeRunStatus Status { get; }
    /// <summary>
    /// Set only by Completed; null for every other status.
    /// </summary>
    public DateTime? CompletedAtUtc { get; }
    /// <summary>
    /// Set only by Skipped; None for every other status.
    /// </summary>
    public ExchangeSkipReason SkipReason { get; }

    /// <summary>
    /// Unclosed boxes or pallets left the station with its statistics.
    /// </summary>
    public bool AggregationCleanedUp { get; }

    public static ExchangeRunResult Completed(DateTime completedAtUtc, bool aggregationCleanedUp)
        => new ExchangeRunResult(ExchangeRunStatus.Completed, completedAtUtc, aggregationCleanedUp: aggregationCleanedUp);

    public static ExchangeRunResult Skipped(ExchangeSkipReason reason) => new ExchangeRunResult(ExchangeRunStatus.Skipped, skipReason: reason);

    public static ExchangeRunResult Cancelled() => new ExchangeRunResult(ExchangeRunStatus.Cancelled);

    /// <summary>
    /// Failed still reports cleanup, because statistics can be exported even when a later step
    /// fails.
    /// </summary>
    public static ExchangeRunResult Failed(bool aggregationCleanedUp)
        => new ExchangeRunResult(ExchangeRunStatus.Failed, aggregationCleanedUp: aggregationCleanedUp);
}

/// <summary>
/// Lets one exchange run at a time, interactive or silent.
/// </summary>
public interface IExchangeGuard
{
    bool TryBegin();
    void End();
}

internal class ExchangeGuard : IExchangeGuard
{
    /// <summary>
    /// 0 means idle and 1 means a run holds the guard.
    /// </summary>
    private int _running;

    /// <summary>
    /// The flag changes from 0 to 1 only if it is 0 now, so when two callers race exactly one of
    /// them gets true.
    /// </summary>
    public bool TryBegin() => Interlocked.CompareExchange(ref _running, 1, 0) == 0;

    /// <summary>
    /// Resets unconditionally and does not check who claimed the flag, so End must follow only a
    /// successful TryBegin.
    /// </summary>
    public void End() => Interlocked.Exchange(ref _running, 0);
}
