using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SimplePacking.Model.Common.Services.HonestSign.Models;

namespace SimplePacking.Model.Common.Services.HonestSign
{
    public static class IntroduceGoodsProductionTypes
    {
        public const string ContractProduction = "CONTRACT_PRODUCTION";

        public static bool IsContract(string productionType) => productionType == ContractProduction;
    }

    public static class BulkIssueOrderResolve
    {
        /// <summary>
        /// Up to max distinct, non-blank codes, in their order.
        /// </summary>
        public static IReadOnlyList<string> TakeSample(IEnumerable<string> codes, int max)
            => codes.Where(c => !string.IsNullOrWhiteSpace(c)).Distinct(StringComparer.Ordinal).Take(max).ToList();
    }

    /// <summary>
    /// The product row of the project with a GTIN; the project's Products table may carry the
    /// columns ProductGroup, TNVED and VeterinaryControl.
    /// </summary>
    public static class ProductGroupResolver
    {
        public static HonestSignProductGroup? ResolveByGtin(global::Common.Project project, string gtin, string fallbackProductGroup)
        {
            var row = FindProduct(project, gtin);
            var apiName = row != null && row.Table.Columns.Contains("ProductGroup") && row["ProductGroup"] is string name && name.Length > 0
                ? name
                : fallbackProductGroup;
            return HonestSignProductGroup.All.FirstOrDefault(g => g.ApiName == apiName);
        }

        /// <summary>
        /// The GTIN in a marking code: the 14 digits after its "01".
        /// </summary>
        public static string GtinOfCode(string code)
            => code != null && code.Length >= 16 && code.StartsWith("01", StringComparison.Ordinal) ? code.Substring(2, 14) : null;

        internal static DataRow FindProduct(global::Common.Project project, string gtin)
        {
            var products = project?.DataSet?.Tables["Products"];
            if (products == null || string.IsNullOrEmpty(gtin) || !products.Columns.Contains("GTIN"))
                return null;
            return products.Rows.Cast<DataRow>().FirstOrDefault(r => (r["GTIN"] as string)?.Trim().PadLeft(14, '0') == gtin.PadLeft(14, '0'));
        }
    }
}

namespace SimplePacking.Model.Common.Services.HonestSign.Utilisation
{
    public static class UtilisationProductLookup
    {
        /// <summary>
        /// Fills each product's TNVED code, where empty, and its veterinary-control flag from the
        /// project's product with its GTIN.
        /// </summary>
        public static void EnrichPuttingIntoCirculationProductInfo(Models.PuttingIntoCirculation document, global::Common.Project project)
        {
            foreach (var product in document.Products)
            {
                var row = ProductGroupResolver.FindProduct(project, ProductGroupResolver.GtinOfCode(product.UitCode) ?? document.Gtin);
                if (row == null)
                    continue;
                if (string.IsNullOrWhiteSpace(product.TnvedCode) && row.Table.Columns.Contains("TNVED"))
                    product.TnvedCode = row["TNVED"] as string;
                if (row.Table.Columns.Contains("VeterinaryControl") && row["VeterinaryControl"] != DBNull.Value)
                    product.VeterinaryControl = Convert.ToBoolean(row["VeterinaryControl"]);
            }
        }
    }
}
