/*
 * Extends the base presenter contract with one read-only update flag.
 */
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.WorkTimeSettings
{
    public interface IWorkTimeSettingsPresenter : IPresenter
    {
        bool IsUpdated { get; }
    }
}
