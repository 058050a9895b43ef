/*
 * Scanner and PLU settings presenter contract: it exposes a WinForms control, loads asynchronously
 * with cancellation, and deinitializes.
 */
using System.Windows.Forms;
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.Settings;

public interface IScannerPluSettingsPresenter : IPresenter
{
    Control GetControl();

    Task LoadAsync(CancellationToken cancellationToken);

    void Deinitialize();
}
