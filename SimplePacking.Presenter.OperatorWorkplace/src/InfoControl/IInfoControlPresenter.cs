/*
 * Info control presenter contract: it exposes its WinForms control, initializes asynchronously
 * with cancellation, and deinitializes.
 */
using System.Windows.Forms;
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.InfoControl;

public interface IInfoControlPresenter : IPresenter
{
    Control GetControl();

    Task InitializeAsync(CancellationToken cancellationToken);

    void Deinitialize();
}
