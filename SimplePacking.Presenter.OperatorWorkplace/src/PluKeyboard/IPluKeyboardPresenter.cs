/*
 * PLU keyboard presenter contract: it raises ProductSelected with a DataRow, hosts a WinForms
 * control, attaches to a project and a USB scanner, and receives USB barcodes and key presses.
 */
using System.Data;
using System.Windows.Forms;
using Common;
using SimplePacking.Presenter.Base;

namespace SimplePacking.Presenter.OperatorWorkplace.PluKeyboard;

public interface IPluKeyboardPresenter : IPresenter
{
    event EventHandler<DataRow> ProductSelected;

    Control GetControl();

    void Attach(Project project, object usbScanner);

    void Deinitialize();

    void NotifyUsbBarcode(string barcode);

    void NotifyUsbKeyPress(char keyChar);
}
