/*
 * Marker contract for resolving and running the exchange settings dialog.
 */
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.Settings;

public interface IExchangeSettingsPresenter : IPresenter
{
}
