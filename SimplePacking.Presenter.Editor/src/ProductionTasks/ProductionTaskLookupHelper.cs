/*
 * Builds the editor's item rows by merging the current project's "Products" table with any
 * existing task lines, both keyed by nomenclature id. It also supplies display helpers for units,
 * statuses and device names. For each product row, CollectItems reads the GTIN padded to 14 digits
 * and infers the unit from a positive target weight. A matching existing line then overrides the
 * GTIN, unit and plan quantity. Lines with no product row are added through FromLine, and the rows
 * come back with planned items first, then ordered by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Services.License;
using SimplePacking.Model.Common.Services.ProductionTasks;
using SimplePacking.View.Editor.ProductionTasks;

namespace SimplePacking.Presenter.Editor.ProductionTasks
{
    internal static class ProductionTaskLookupHelper
    {
        public static ProductionTaskCreationItem[] CollectItems(
            ICurrentProjectService currentProjectService,
            IReadOnlyDictionary<int, ProductionTaskLine> existingLines = null)
        {
            // Items are keyed by id, so a later table row with the same Id replaces an earlier
            // one.
            var items = new System.Collections.Generic.Dictionary<int, ProductionTaskCreationItem>();
            var project = currentProjectService?.Project;
            var dataSet = project?.DataSet;
            // A missing project, data set or "Products" table leaves products null, and the result
            // then holds only existing lines.
            var products = dataSet?.Tables != null && dataSet.Tables.Contains("Products")
                ? dataSet.Tables["Products"]
                : null;
            if (products != null)
            {
                foreach (System.Data.DataRow row in products.Rows)
                {
                    // Rows with a DBNull name or id are skipped, as are rows whose name is blank
                    // after conversion.
                    if (row["Name"] == System.DBNull.Value || row["Id"] == System.DBNull.Value)
                    {
                        continue;
                    }

                    var productName = row["Name"]?.ToString();
                    if (string.IsNullOrWhiteSpace(productName))
                    {
                        continue;
                    }

                    // The Id value must be convertible to int.
                    var nomenclatureId = Convert.ToInt32(row["Id"]);
                    var gtin = ReadGtin(row);
                    var resolvedUnit = ResolveUnit(row);
                    ProductionTaskLine existingLine = null;
                    // The product name always comes from the table, while the GTIN, unit and plan
                    // come from the saved line when one exists.
                    existingLines?.TryGetValue(nomenclatureId, out existingLine);
                    items[nomenclatureId] = new ProductionTaskCreationItem
                    {
                        NomenclatureId = nomenclatureId,
                        ProductName = productName,
                        Gtin = existingLine?.Gtin ?? gtin,
                        Unit = existingLine?.Unit ?? resolvedUnit,
                        UnitDisplayName = FormatUnit(existingLine?.Unit ?? resolvedUnit),
                        PlanQty = existingLine?.PlanQty ?? 0m
                    };
                }
            }

            // Lines whose product is missing from the table still appear, so their saved plan
            // quantities stay visible and editable.
            if (existingLines != null)
            {
                foreach (var line in existingLines.Values)
                {
                    if (line == null || items.ContainsKey(line.NomenclatureId))
                    {
                        continue;
                    }

                    items[line.NomenclatureId] = FromLine(line);
                }
            }

            // Sorting descending on a bool puts true first. For example, Zinc(2), Apple(0),
            // Bread(1) orders as Bread, Zinc, Apple.
            return items.Values
                .OrderByDescending(item => item.PlanQty > 0)
                .ThenBy(item => item.ProductName)
                .ToArray();
        }

        /// <summary>
        /// A blank product name falls back to the id, so id 42 shows as "#42", and a null GTIN
        /// becomes empty.
        /// </summary>
        public static ProductionTaskCreationItem FromLine(ProductionTaskLine line)
        {
            if (line == null)
            {
                throw new ArgumentNullException(nameof(line));
            }

            return new ProductionTaskCreationItem
            {
                NomenclatureId = line.NomenclatureId,
                ProductName = string.IsNullOrWhiteSpace(line.ProductName)
                    ? $"#{line.NomenclatureId}"
                    : line.ProductName,
                Gtin = line.Gtin ?? string.Empty,
                Unit = line.Unit,
                UnitDisplayName = FormatUnit(line.Unit),
                PlanQty = line.PlanQty
            };
        }

        /// <summary>
        /// Devices with a blank code are skipped, and for a repeated code the last device's name
        /// wins; a null license or device list gives an empty map.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> CollectDeviceNames(LicenseInfo licenseInfo)
        {
            if (licenseInfo?.Devices == null)
            {
                return new System.Collections.Generic.Dictionary<string, string>();
            }

            return licenseInfo.Devices
                .Where(device => !string.IsNullOrWhiteSpace(device?.DeviceCode))
                .GroupBy(device => device.DeviceCode)
                .ToDictionary(group => group.Key, group => group.Last().Name);
        }

        /// <summary>
        /// Every unit other than Pieces is shown with the kilogram label.
        /// </summary>
        public static string FormatUnit(ProductionTaskUnit unit)
        {
            return unit == ProductionTaskUnit.Pieces
                ? Resource.ProductionTasks_Unit_Pieces
                : Resource.ProductionTasks_Unit_Kg;
        }

        /// <summary>
        /// Draft and any value not listed here fall through to the Draft text.
        /// </summary>
        public static string FormatStatus(ProductionTaskStatus status)
        {
            switch (status)
            {
                case ProductionTaskStatus.Sent:
                    return Resource.ProductionTasks_Status_Sent;
                case ProductionTaskStatus.InProgress:
                    return Resource.ProductionTasks_Status_InProgress;
                case ProductionTaskStatus.Completed:
                    return Resource.ProductionTasks_Status_Completed;
                case ProductionTaskStatus.Cancelled:
                    return Resource.ProductionTasks_Status_Cancelled;
                default:
                    return Resource.ProductionTasks_Status_Draft;
            }
        }

        /// <summary>
        /// The target weight is parsed with invariant culture. A missing column, DBNull,
        /// unparseable text, or a value of zero or below all give Pieces; only a positive weight
        /// gives Kg.
        /// </summary>
        private static ProductionTaskUnit ResolveUnit(System.Data.DataRow row)
        {
            var hasPieceWeight = row.Table.Columns.Contains("SPTargetWeightField")
                && row["SPTargetWeightField"] != System.DBNull.Value
                && decimal.TryParse(Convert.ToString(row["SPTargetWeightField"], CultureInfo.InvariantCulture),
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out var weight)
                && weight > 0m;

            return hasPieceWeight ? ProductionTaskUnit.Kg : ProductionTaskUnit.Pieces;
        }

        /// <summary>
        /// A missing GTIN column or a DBNull value gives an empty string, not null.
        /// </summary>
        private static string ReadGtin(System.Data.DataRow row)
        {
            if (!row.Table.Columns.Contains("GTIN") || row["GTIN"] == System.DBNull.Value)
            {
                return string.Empty;
            }

            var rawGtin = row["GTIN"];
            // A decimal GTIN is formatted with "0" so it has no decimal point or exponent; for
            // example, 4601234567890m becomes "4601234567890".
            var gtin = rawGtin is string text
                ? text
                : rawGtin is decimal decimalValue
                    ? decimalValue.ToString("0", CultureInfo.InvariantCulture)
                    : Convert.ToString(rawGtin, CultureInfo.InvariantCulture);

            return NormalizeGtin(gtin);
        }

        private static string NormalizeGtin(string gtin)
        {
            if (string.IsNullOrWhiteSpace(gtin))
            {
                return string.Empty;
            }

            gtin = gtin.Trim();
            // Short codes are left-padded with zeros to 14 characters, as "12345" becomes
            // "00000000012345"; longer codes pass through unchanged.
            return gtin.Length < 14 ? gtin.PadLeft(14, '0') : gtin;
        }
    }
}
