/*
 * Statistics presenter contract that also receives barcode scans, exposes a WinForms control,
 * initializes asynchronously with cancellation, and deinitializes.
 */
using System.Windows.Forms;
using SimplePacking.Model.OperatorWorkplace.Services.BarcodeScanner;
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.Statistics;

public interface IStatisticsPresenter : IPresenter, IBarcodeScannerListener
{
    Control GetControl();

    Task InitializeAsync(CancellationToken cancellationToken);

    void Deinitialize();
}
