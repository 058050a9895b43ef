/*
 * Settings presenter contract: it exposes a WinForms control, initializes asynchronously with
 * cancellation, and deinitializes.
 */
using System.Windows.Forms;
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.Settings;

public interface ISettingsPresenter : IPresenter
{
    Control GetControl();

    Task InitializeAsync(CancellationToken cancellationToken);

    void Deinitialize();
}
