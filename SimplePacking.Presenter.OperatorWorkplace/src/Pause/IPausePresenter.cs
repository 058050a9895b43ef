/*
 * Pause presenter contract that adds only the Continued flag to IPresenter.
 */
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.Pause;

public interface IPausePresenter : IPresenter
{
    bool Continued { get; }
}
