/*
 * Presenter contract for validation by barcode scanner: it receives scans and exposes its outcome
 * as a ValidationByBarcodeScannerEnum named Result.
 */
using SimplePacking.Model.OperatorWorkplace.Services.BarcodeScanner;
using SimplePacking.Presenter.Base;
using SimplePacking.View.OperatorWorkplace.ValidationByBarcodeScanner;

namespace SimplePacking.Presenter.OperatorWorkplace.ValidationByBarcodeScanner;

public interface IValidationByBarcodeScannerPresenter : IPresenter, IBarcodeScannerListener
{
    ValidationByBarcodeScannerEnum Result { get; }
}
