/*
 * Contract for the single mode presenter: it hosts a WinForms control, receives barcode scans,
 * binds to a Project, initializes asynchronously, deinitializes, and resets after a successful
 * exchange.
 */
using System.Windows.Forms;
using Common;
using SimplePacking.Model.OperatorWorkplace.Services.BarcodeScanner;
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.SingleMode;

public interface ISingleModePresenter : IPresenter, IBarcodeScannerListener
{
    Control GetControl();

    void AttachProject(Project project);

    Task InitializeAsync(CancellationToken cancellationToken);

    void Deinitialize();

    void ResetAfterSuccessfulExchange();
}
