/*
 * Packing list settings presenter contract: it exposes a WinForms control, loads asynchronously
 * with cancellation, and deinitializes afterwards.
 */
using System.Windows.Forms;
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.Settings;

public interface IPackingListSettingsPresenter : IPresenter
{
    Control GetControl();

    Task LoadAsync(CancellationToken cancellationToken);

    void Deinitialize();
}
