/*
 * Outcome of barcode scanner validation: cancelled by the user or validated.
 */
namespace SimplePacking.View.OperatorWorkplace.ValidationByBarcodeScanner;

public enum ValidationByBarcodeScannerEnum
{
    Cancelled,
    Validated
}
