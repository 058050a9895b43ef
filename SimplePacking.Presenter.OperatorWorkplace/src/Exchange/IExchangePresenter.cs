using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.Exchange;

public interface IExchangePresenter : IPresenter
{
    /// <summary>
    /// True when the operator dismissed the flash-drive picker during the latest run.
    /// </summary>
    bool IsCancelled { get; }

    /// <summary>
    /// Обнаруженные открытые агрегации были закрыты в ходе синхронизации.
    /// </summary>
    bool AggregationWasCleanedUp { get; }
}
