/*
 * Default packing-list layouts built in code. Each report sets its title and adds one column per
 * field of the box or pallet row type, bound by property name through nameof, so renaming a row
 * property fails to compile instead of leaving a dangling binding. The base reports also add the
 * date parameters. PalletReport1 and PalletReport2 extend their parents, whose constructors run
 * first, so each Insert index counts the columns already added.
 */
using DevExpress.XtraReports.UI;
using SimplePackingDesktop.Controls.PackingList;

namespace SimplePackingDesktop.Reports
{
    /// <summary>
    /// The default box packing list: one row per box.
    /// </summary>
    public class BoxReport : XtraReport
    {
        public BoxReport()
        {
            Title = Resource.Report_Box;
            Columns.Add(new ReportColumn { Caption = Resource.Report_Tpic, Field = nameof(PackingListBox.Tpic) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_Product, Field = nameof(PackingListBox.ProductName) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_Gtin, Field = nameof(PackingListBox.Gtin) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_Portions, Field = nameof(PackingListBox.PortionCount) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_NetWeight, Field = nameof(PackingListBox.NetWeight) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_DateTime, Field = nameof(PackingListBox.DateTime) });
            PackingListReportHelper.AddDateParameters(this);
        }
    }

    /// <summary>
    /// The default pallet packing list: the count of boxes and portions per pallet.
    /// </summary>
    public class PalletReport : XtraReport
    {
        public PalletReport()
        {
            Title = Resource.Report_Pallet;
            Columns.Add(new ReportColumn { Caption = Resource.Report_Tpic, Field = nameof(PackingListPallet.Tpic) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_Boxes, Field = nameof(PackingListPallet.BoxCount) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_Portions, Field = nameof(PackingListPallet.PortionCount) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_DateTime, Field = nameof(PackingListPallet.DateTime) });
            PackingListReportHelper.AddDateParameters(this);
        }
    }

    /// <summary>
    /// The pallet packing list with the products and their weight.
    /// </summary>
    public class PalletReport1 : PalletReport
    {
        public PalletReport1()
        {
            // PalletReport leaves Tpic, Boxes, Portions and DateTime. Index 1 puts Product after
            // Tpic and NetWeight goes last, giving Tpic, Product, Boxes, Portions, DateTime,
            // NetWeight.
            Columns.Insert(1, new ReportColumn { Caption = Resource.Report_Product, Field = nameof(PackingListPallet.ProductName) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_NetWeight, Field = nameof(PackingListPallet.NetWeight) });
        }
    }

    /// <summary>
    /// The pallet packing list with net and gross weight.
    /// </summary>
    public class PalletReport2 : PalletReport1
    {
        public PalletReport2()
        {
            // Index 2 places Gtin after Product, and GrossWeight follows NetWeight, giving Tpic,
            // Product, Gtin, Boxes, Portions, DateTime, NetWeight, GrossWeight.
            Columns.Insert(2, new ReportColumn { Caption = Resource.Report_Gtin, Field = nameof(PackingListPallet.Gtin) });
            Columns.Add(new ReportColumn { Caption = Resource.Report_GrossWeight, Field = nameof(PackingListPallet.GrossWeight) });
        }
    }
}
