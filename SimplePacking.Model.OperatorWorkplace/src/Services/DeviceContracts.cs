using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;

namespace SimplePacking.Model.OperatorWorkplace.Services.Scales
{
    public interface IAvailableScalesProvider
    {
        IReadOnlyList<AvailableScaleInfo> GetAvailableScales();
    }

    public class AvailableScaleInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }
}

namespace SimplePacking.Model.OperatorWorkplace.Services.PluKeyboard
{
    /// <summary>
    /// The PLU keyboard, a USB HID device whose barcodes and keys arrive as events.
    /// </summary>
    public interface IPluUsbScanner
    {
        event EventHandler<string> BarcodeReaded;
        event EventHandler<char> KeyPressed;
    }

    public interface IPluUsbScannerFactory
    {
        IPluUsbScanner TryCreate();
    }
}

namespace SimplePacking.Model.OperatorWorkplace.Services.BarcodeScanner
{
    /// <summary>
    /// A presenter that takes barcode scanner input.
    /// </summary>
    public interface IBarcodeScannerListener
    {
    }
}

namespace SimplePacking.Model.OperatorWorkplace.Services.KeyboardDevice
{
    public class RefreshingDeviceListError : Error
    {
    }

    public class NoDevicesAreRegisteredError : Error
    {
    }
}
