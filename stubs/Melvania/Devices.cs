// Stand-ins for the Melvania device libraries: scales (Melvania.ScaleLib) and the USB HID scanner
// (Melvania.UsbScanner). They know of no device unless told of one: MELVANIA_SCALES lists scales as
// "id:name;id:name", MELVANIA_USB_DEVICES lists USB device ids separated by ";". An opened scanner's
// input comes in through Receive, as a device driver would hand it on.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melvania.ScaleLib.Scale
{
    public class ScaleInfo
    {
        public ScaleInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }

        public string GetFriendlyName() => $"{Name} ({Id})";
    }

    public static class ScaleEnumerator
    {
        public static IEnumerable<ScaleInfo> Enumerate()
            => (Environment.GetEnvironmentVariable("MELVANIA_SCALES") ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(new[] { ':' }, 2))
                .Select(parts => new ScaleInfo(int.Parse(parts[0]), parts.Length > 1 ? parts[1] : "Scale"));
    }

    public class WeightInfo
    {
    }
}

namespace Melvania.UsbScanner
{
    public class USBDeviceItem
    {
        public string ID { get; set; }
    }

    public class ScannerEventArgs : EventArgs
    {
        public ScannerEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public class USBScanner : IDisposable
    {
        public USBScanner(USBDeviceItem item)
        {
            Device = item;
            Opened.Add(this);
        }

        /// <summary>
        /// Scanners opened and not disposed.
        /// </summary>
        public static List<USBScanner> Opened { get; } = new List<USBScanner>();

        public USBDeviceItem Device { get; }

        public event EventHandler<ScannerEventArgs> OnReadBarcode;
        public event EventHandler<char> OnKeyPress;

        public static IEnumerable<USBDeviceItem> GetUSBDevices()
            => (Environment.GetEnvironmentVariable("MELVANIA_USB_DEVICES") ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(id => new USBDeviceItem { ID = id });

        /// <summary>
        /// Input from the device: one character is a key press, more make a barcode.
        /// </summary>
        public void Receive(string input)
        {
            if (input.Length == 1)
                OnKeyPress?.Invoke(this, input[0]);
            else
                OnReadBarcode?.Invoke(this, new ScannerEventArgs(input));
        }

        public void Dispose() => Opened.Remove(this);
    }
}
