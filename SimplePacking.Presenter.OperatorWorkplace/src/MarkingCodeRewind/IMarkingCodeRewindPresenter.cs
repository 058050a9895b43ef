/*
 * Presenter contract for marking code rewind that adds only the IsApplied flag.
 */
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.MarkingCodeRewind;

public interface IMarkingCodeRewindPresenter : IPresenter
{
    bool IsApplied { get; }
}
