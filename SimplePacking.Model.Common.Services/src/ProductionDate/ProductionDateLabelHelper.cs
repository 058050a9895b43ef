/*
 * Examines a label template's items to decide whether the template must be validated before
 * printing. Text box and barcode formulas are searched for references to the production date,
 * while only barcode formulas are searched for marking-code functions. ShouldValidateBeforePrint
 * combines the two checks: a production-date reference always requires validation, and marking
 * codes require it only when the template type is "portion". A null template or a null item list
 * makes every check return false.
 */
using Common;
using Common.Label;
using System.Linq;

namespace SimplePacking.Model.Common.Services.ProductionDate
{
    /// <summary>
    /// Проверка шаблонов этикеток на использование переменной даты производства.
    /// </summary>
    public static class ProductionDateLabelHelper
    {
        /// <summary>
        /// Returns true at the first text box or barcode whose formula refers to the production
        /// date. Any other item type leaves formula null and is skipped.
        /// </summary>
        public static bool RequiresProductionDate(LabelTemplate2024 labelTemplate)
        {
            if (labelTemplate?.Items == null)
            {
                return false;
            }

            foreach (var item in labelTemplate.Items)
            {
                string formula = null;

                if (item is global::Common.Labels.TextBoxLabel textBox)
                {
                    formula = textBox.Formula;
                }
                else if (item is global::Common.Labels.BarcodeLabel barcode)
                {
                    formula = barcode.Formula;
                }

                if (!string.IsNullOrEmpty(formula) && ContainsProductionDateReference(formula))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Шаблон с кодами маркировки (формулы CRPTGET или NEXTMC в штрихкодах).
        /// </summary>
        public static bool UsesHonestSignMarking(LabelTemplate2024 labelTemplate)
        {
            if (labelTemplate?.Items == null)
            {
                return false;
            }

            // Unlike the date check, this match is case-sensitive, and only barcode items are
            // inspected.
            return labelTemplate.Items
                .OfType<global::Common.Labels.BarcodeLabel>()
                .Any(x => !string.IsNullOrWhiteSpace(x.Formula)
                          && (x.Formula.Contains("CRPTGET") || x.Formula.Contains("NEXTMC")));
        }

        public static bool ShouldValidateBeforePrint(LabelTemplate2024 labelTemplate, string labelTemplateType)
        {
            if (RequiresProductionDate(labelTemplate))
            {
                return true;
            }

            // The type comparison ignores case, so "Portion" also matches, while a null type never
            // does.
            return string.Equals(labelTemplateType, "portion", System.StringComparison.OrdinalIgnoreCase)
                   && UsesHonestSignMarking(labelTemplate);
        }

        private static bool ContainsProductionDateReference(string formula)
        {
            // The shelf-life function name matches in any letter case, but the variable name must
            // match exactly. For example, "addshelflife(...)" counts, but a lower-cased variable
            // name does not.
            return formula.IndexOf("ADDSHELFLIFE", System.StringComparison.OrdinalIgnoreCase) >= 0
                   || formula.IndexOf("ДатаПроизводства", System.StringComparison.Ordinal) >= 0;
        }
    }
}
