/*
 * Covers three rule sets. The first reads the production date from the project's
 * "ДатаПроизводства" request variable, with a distinct message for each way that can fail. The
 * second decides whether a label template must be validated before printing. The third judges
 * production-task completion, where pieces must match the plan exactly and kilograms may land
 * inside a percentage tolerance around it.
 */
using System;
using System.Collections.Generic;
using Common.Label;
using Common.Labels;
using SimplePacking.Model.Common.Services.ProductionDate;
using SimplePacking.Model.Common.Services.ProductionTasks;
using Xunit;

namespace SimplePacking.Tests.Common
{
    public class ProductionRulesTests
    {
        /// <summary>
        /// Builds a project with one request variable and passes the value through untouched, so
        /// tests can supply a DateTime, null or a string. The name defaults to the production-date
        /// variable.
        /// </summary>
        private static global::Common.Project Project(object value, string name = "ДатаПроизводства")
        {
            var project = new global::Common.Project();
            project.UserRequestVariables.Add(new global::Common.Variable { Name = name, Value = value });
            return project;
        }

        [Fact]
        public void ProductionDateComesFromTheProjectVariableWithAMessageForEachFailure()
        {
            using var host = new TestHost();
            var provider = host.Get<IProductionDateProvider>();
            Assert.Equal(new DateTime(2026, 12, 1), provider.GetProductionDate(Project(new DateTime(2026, 12, 1))).Value);
            Assert.Equal("Проект не загружен", provider.GetProductionDate(null).Errors[0].Message);
            Assert.Equal("В проекте нет переменной «ДатаПроизводства»", provider.GetProductionDate(Project(null, "Другая")).Errors[0].Message);
            Assert.Equal("Не задано значение переменной «ДатаПроизводства»", provider.GetProductionDate(Project(null)).Errors[0].Message);
            // Text that reads like a date is still refused; only a DateTime value is accepted.
            Assert.Equal("Значение переменной «ДатаПроизводства» не является датой", provider.GetProductionDate(Project("01.12.2026")).Errors[0].Message);
        }

        [Fact]
        public void LabelsNeedValidationForAProductionDateOrForCodesOnAPortionLabel()
        {
            // addShelfLife in a text formula makes a label need validation for any label kind.
            // NEXTMC in a barcode counts only when the kind is "Portion".
            var withDate = new LabelTemplate2024 { Items = { new TextBoxLabel { Formula = "addShelfLife(1)" } } };
            var withCodes = new LabelTemplate2024 { Items = { new BarcodeLabel { Formula = "NEXTMC()" } } };
            Assert.True(ProductionDateLabelHelper.ShouldValidateBeforePrint(withDate, "box"));
            Assert.True(ProductionDateLabelHelper.ShouldValidateBeforePrint(withCodes, "Portion"));
            Assert.False(ProductionDateLabelHelper.ShouldValidateBeforePrint(withCodes, "box"));
            // The variable's name appearing in a barcode formula does not make the label require a
            // production date.
            Assert.False(ProductionDateLabelHelper.RequiresProductionDate(new LabelTemplate2024 { Items = { new BarcodeLabel { Formula = "датапроизводства" } } }));
        }

        [Fact]
        public void TaskCompletionUsesExactPiecesAndAToleranceRangeForWeight()
        {
            // With a 3% tolerance on a plan of 10 kg, the weight range is 9.7 to 10.3. The weight
            // line at 9.7 is inside it, so only the pieces line at 9 of 10 keeps the task open. At
            // 10.31 the weight is past the upper bound and the task is open again. A task with no
            // lines never counts as complete.
            var pieces = new ProductionTaskLine { Unit = ProductionTaskUnit.Pieces, PlanQty = 10, FactQty = 9 };
            var weight = new ProductionTaskLine { Unit = ProductionTaskUnit.Kg, PlanQty = 10, FactQty = 9.7m };
            var task = new ProductionTask { WeightTolerancePercent = 3, Lines = new List<ProductionTaskLine> { pieces, weight } };

            Assert.False(ProductionTaskCompletionEvaluator.IsTaskComplete(task));
            pieces.FactQty = 10;
            Assert.True(ProductionTaskCompletionEvaluator.IsTaskComplete(task));
            weight.FactQty = 10.31m;
            Assert.False(ProductionTaskCompletionEvaluator.IsTaskComplete(task));
            Assert.False(ProductionTaskCompletionEvaluator.IsTaskComplete(new ProductionTask()));

            // Pieces at 10 plus 1 would exceed the plan of 10. Weight at 9 plus 1.3 reaches
            // exactly the 10.3 upper bound and is allowed. Weight at 9.7 plus 0.1 is refused, even
            // though 9.8 is under 10.3.
            Assert.False(ProductionTaskCompletionEvaluator.CanAddFact(pieces, 3, 10, 1));
            Assert.True(ProductionTaskCompletionEvaluator.CanAddFact(weight, 3, 9, 1.3m));
            Assert.False(ProductionTaskCompletionEvaluator.CanAddFact(weight, 3, 9.7m, 0.1m));
            // Remaining weight is the upper bound minus the fact: 10.3 − 9 = 1.3.
            Assert.Equal(1.3m, ProductionTaskCompletionEvaluator.GetRemainingQty(new ProductionTaskLine { Unit = ProductionTaskUnit.Kg, PlanQty = 10, FactQty = 9 }, 3));
            // Rounds to three decimals with the midpoint going up. Rounding to even would give
            // 9.700 here.
            Assert.Equal(9.701m, ProductionTaskCompletionEvaluator.RoundQty(9.7005m));
        }
    }
}
