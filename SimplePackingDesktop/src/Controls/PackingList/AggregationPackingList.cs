/*
 * Turns aggregation boxes and pallets into flat slip objects and prints them with DevExpress
 * report templates. The printer picks the most recently closed non-empty box or pallet from the
 * open aggregation tree. It checks the packing mode against the settings, converts the unit
 * through the adapter, and loads the template from file. It then binds the single slip, fills the
 * date parameters, and prints the report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.XtraReports.UI;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.ProductionDate;
using SimplePacking.Model.OperatorWorkplace.Services.Packing;

namespace SimplePackingDesktop.Controls.PackingList
{
    /// <summary>
    /// A box as the packing list shows it.
    /// </summary>
    public class PackingListBox
    {
        public string Tpic { get; set; }
        public DateTime DateTime { get; set; }
        public string ProductName { get; set; }
        public string Gtin { get; set; }
        public int PortionCount { get; set; }
        public decimal NetWeight { get; set; }
        public decimal GrossWeight { get; set; }
    }

    /// <summary>
    /// A pallet as the packing list shows it, with its boxes.
    /// </summary>
    public class PackingListPallet : PackingListBox
    {
        /// <summary>
        /// Counts only the boxes that ToPallet kept, which are those with portions.
        /// </summary>
        public int BoxCount => Boxes.Count;
        public List<PackingListBox> Boxes { get; set; } = new List<PackingListBox>();
    }

    public static class AggregationPackingListAdapter
    {
        /// <summary>
        /// Totals and product fields come from the box's own portions.
        /// </summary>
        public static PackingListBox ToBox(AggregationBoxDto box, global::Common.Project project)
            => Fill(new PackingListBox { Tpic = box.Tpic, DateTime = box.DateTime }, box.Portions, project);

        public static PackingListPallet ToPallet(AggregationPalletDto pallet, global::Common.Project project)
        {
            // Boxes with null or empty portion lists are left out of both the pallet totals and
            // the box list.
            var boxes = pallet.Boxes.Where(b => b.Portions != null && b.Portions.Count > 0).ToList();
            // Pallet totals cover the portions of the kept boxes; for example, boxes with 3, 2 and
            // 0 portions give PortionCount 5 and BoxCount 2.
            var result = Fill(new PackingListPallet { Tpic = pallet.Tpic, DateTime = pallet.DateTime }, boxes.SelectMany(b => b.Portions).ToList(), project);
            result.Boxes = boxes.Select(b => ToBox(b, project)).ToList();
            return result;
        }

        /// <summary>
        /// Names and GTINs of the portions, or the project's selected product where they have none.
        /// </summary>
        private static T Fill<T>(T item, IReadOnlyCollection<AggregationPortionDto> portions, global::Common.Project project) where T : PackingListBox
        {
            // Names and GTINs that are null or empty are skipped and the rest are made distinct,
            // so portions named A, A and B give "A, B".
            var names = portions.Select(p => p.Name).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
            var gtins = portions.Select(p => p.Gtin).Where(g => !string.IsNullOrEmpty(g)).Distinct().ToList();
            // With no names, the project's selected product name is used, and the result is null
            // if there is no project, no product, or a name that is not a string.
            item.ProductName = names.Count > 0 ? string.Join(", ", names) : project?.SelectedProduct?["Name"] as string;
            item.Gtin = gtins.Count > 0 ? string.Join(", ", gtins) : project?.GetCurrentGtin();
            item.PortionCount = portions.Count;
            // Missing weights count as zero, so a unit with no weights totals 0.
            item.NetWeight = portions.Sum(p => p.NetWeight ?? 0m);
            item.GrossWeight = portions.Sum(p => p.GrossWeight ?? 0m);
            return item;
        }
    }

    public static class PackingListReportHelper
    {
        public const string ReportDateTimeParameter = "ReportDateTime";
        public const string ProductionDateParameter = "ProductionDate";

        internal static void AddDateParameters(XtraReport report)
        {
            report.Parameters.Add(new Parameter { Name = ReportDateTimeParameter });
            report.Parameters.Add(new Parameter { Name = ProductionDateParameter });
        }

        /// <summary>
        /// The report's time is now; the production date is the project's, when it has one.
        /// </summary>
        public static void ApplyReportDateTime(XtraReport report, global::Common.Project project, IProductionDateProvider productionDateProvider)
        {
            // Each parameter is set only if the template defines it.
            if (report.Parameters[ReportDateTimeParameter] is Parameter reportDateTime)
                reportDateTime.Value = DateTime.Now;
            var productionDate = productionDateProvider.GetProductionDate(project);
            // The production date goes in as a short date string in the current culture, and only
            // when the provider succeeds; otherwise the template's value stays.
            if (productionDate.IsSuccess && report.Parameters[ProductionDateParameter] is Parameter parameter)
                parameter.Value = productionDate.Value.ToShortDateString();
        }
    }

    /// <summary>
    /// Prints the slip of the box or pallet closed last, when the settings ask for it for the mode
    /// and its template file exists.
    /// </summary>
    public static class AggregationPackingListPrinter
    {
        public static bool TryPrintBoxSlip(OpenAggregationTreeDto tree, global::Common.Project project, IProductionDateProvider productionDateProvider,
            PackingListSettings settings, PackingMode mode)
        {
            // Searches the boxes of every pallet for closed boxes that have portions and takes the
            // one with the latest time. Because the sort is stable, ties keep tree order.
            var box = tree?.Pallets?.SelectMany(p => p.Boxes ?? new List<AggregationBoxDto>())
                .Where(b => b.IsClosed && b.Portions?.Count > 0)
                .OrderByDescending(b => b.DateTime)
                .FirstOrDefault();
            // Short-circuits, so nothing is loaded or printed, and false is returned, when the
            // mode is not enabled or no box qualifies.
            return settings.PrintBoxSlipModes.Contains(mode) && box != null
                && Print(settings.GetBoxTemplate(mode), AggregationPackingListAdapter.ToBox(box, project), project, productionDateProvider);
        }

        public static bool TryPrintPalletSlip(OpenAggregationTreeDto tree, global::Common.Project project, IProductionDateProvider productionDateProvider,
            PackingListSettings settings, PackingMode mode)
        {
            // A pallet qualifies only if it is closed and at least one of its boxes has portions.
            var pallet = tree?.Pallets?
                .Where(p => p.IsClosed && p.Boxes != null && p.Boxes.Any(b => b.Portions?.Count > 0))
                .OrderByDescending(p => p.DateTime)
                .FirstOrDefault();
            return settings.PrintPalletSlipModes.Contains(mode) && pallet != null
                && Print(settings.GetPalletTemplate(mode), AggregationPackingListAdapter.ToPallet(pallet, project), project, productionDateProvider);
        }

        /// <summary>
        /// Returns false without loading anything when the template path is blank or the file does
        /// not exist, and returns true after printing.
        /// </summary>
        private static bool Print(string template, object slip, global::Common.Project project, IProductionDateProvider productionDateProvider)
        {
            if (string.IsNullOrWhiteSpace(template) || !File.Exists(template))
                return false;

            using var report = XtraReport.FromFile(template, true);
            // The report is bound to a one-item list that holds only the slip.
            report.DataSource = new List<object> { slip };
            PackingListReportHelper.ApplyReportDateTime(report, project, productionDateProvider);
            // The print tool and the report are both disposed once printing returns.
            using var printTool = new ReportPrintTool(report, false);
            printTool.Print();
            return true;
        }
    }
}
