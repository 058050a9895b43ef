/*
 * Measures production against a production task and decides whether more may be added. Any unit
 * other than Pieces is treated as weight, and its fact is accepted anywhere within the plan plus
 * or minus the tolerance percent, with the bounds rounded to three decimals. A piece line is
 * complete once its fact reaches the plan, and additions may never take it past the plan. A line
 * with no positive plan counts as complete and never blocks an addition. CanAddFact and
 * GetRemainingQty use the same bounds as the completion checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimplePacking.Model.Common.Services.ProductionTasks
{
    /// <summary>
    /// Расчёт допустимого диапазона и завершённости производственного задания (веса и штуки).
    /// </summary>
    public static class ProductionTaskCompletionEvaluator
    {
        /// <summary>
        /// This is only a default. IsTaskComplete uses each task's own WeightTolerancePercent, and
        /// the other methods take the percentage as a parameter.
        /// </summary>
        public const decimal DefaultWeightTolerancePercent = 3.0m;

        /// <summary>
        /// Нижняя и верхняя границы фактического количества по строке.
        /// </summary>
        public static (decimal lowerBound, decimal upperBound) GetEffectiveBounds(decimal planQty, decimal tolerancePercent)
        {
            // A zero or negative plan gives the empty range (0, 0).
            if (planQty <= 0m)
            {
                return (0m, 0m);
            }

            // For example, a plan of 10 kg at 3% gives a ratio of 0.03, a lower bound of 9.700 and
            // an upper bound of 10.300.
            decimal ratio = tolerancePercent / 100m;
            decimal lower = RoundQty(planQty * (1m - ratio));
            decimal upper = RoundQty(planQty * (1m + ratio));

            return (lower, upper);
        }

        public static (decimal lowerBound, decimal upperBound) GetEffectiveBounds(
            ProductionTaskLine line,
            decimal tolerancePercent)
        {
            if (line == null)
            {
                return (0m, 0m);
            }

            return GetEffectiveBounds(line.PlanQty, tolerancePercent);
        }

        public static bool IsLineComplete(ProductionTaskLine line, decimal tolerancePercent)
        {
            if (line == null || line.PlanQty <= 0m)
            {
                return true;
            }

            // Pieces have no tolerance: 9 of 10 is incomplete, while 10 or 11 of 10 counts as
            // complete.
            if (line.Unit == ProductionTaskUnit.Pieces)
            {
                return line.FactQty >= line.PlanQty;
            }

            var bounds = GetEffectiveBounds(line.PlanQty, tolerancePercent);
            // A weight line is complete only inside the range, so overshooting, such as 10.4
            // against a plan of 10 at 3%, is not complete.
            return line.FactQty >= bounds.lowerBound && line.FactQty <= bounds.upperBound;
        }

        public static bool IsTaskComplete(ProductionTask task)
        {
            if (task == null)
            {
                return false;
            }

            // A null line list is treated as empty, and a task with no lines is never complete.
            List<ProductionTaskLine> lines = task.Lines ?? new List<ProductionTaskLine>();
            if (lines.Count == 0)
            {
                return false;
            }

            // Lines without a positive plan always pass, and the tolerance comes from the task
            // itself.
            return lines.All(line => line.PlanQty <= 0m || IsLineComplete(line, task.WeightTolerancePercent));
        }

        /// <summary>
        /// Можно ли добавить qty ещё к уже имеющемуся факту без превышения верхней границы.
        /// </summary>
        public static bool CanAddFact(
            ProductionTaskLine line,
            decimal tolerancePercent,
            decimal currentFact,
            decimal qty)
        {
            // With no line, no positive plan or a non-positive quantity, there is nothing to
            // limit, so the addition is allowed.
            if (line == null || line.PlanQty <= 0m || qty <= 0m)
            {
                return true;
            }

            if (line.Unit == ProductionTaskUnit.Pieces)
            {
                return currentFact + qty <= line.PlanQty;
            }

            // A temporary line holding the current fact lets IsLineComplete decide whether the
            // range has already been reached. Once it has, no more weight is accepted. For
            // example, with a plan of 10 at 3% and a current fact of 9.8, adding 0.1 is refused
            // even though 9.9 is within 10.3. A fact of 9.0 accepts 1.2, because 10.2 is at most
            // 10.3, but refuses 1.5.
            ProductionTaskLine capacityLine = new ProductionTaskLine
            {
                PlanQty = line.PlanQty,
                FactQty = currentFact,
                Unit = line.Unit
            };

            if (IsLineComplete(capacityLine, tolerancePercent))
            {
                return false;
            }

            var bounds = GetEffectiveBounds(line.PlanQty, tolerancePercent);
            return currentFact + qty <= bounds.upperBound;
        }

        public static decimal GetRemainingQty(ProductionTaskLine line, decimal tolerancePercent)
        {
            if (line == null || line.PlanQty <= 0m)
            {
                return 0m;
            }

            if (line.Unit == ProductionTaskUnit.Pieces)
            {
                return Math.Max(0m, line.PlanQty - line.FactQty);
            }

            var bounds = GetEffectiveBounds(line.PlanQty, tolerancePercent);
            // Weight remaining is measured to the upper bound, not to the plan. For example, a
            // plan of 10 at 3% with a fact of 9 leaves 1.3. With a fact of 9.8 it still reports
            // 0.5, even though CanAddFact already refuses any addition.
            return Math.Max(0m, bounds.upperBound - line.FactQty);
        }

        public static decimal RoundQty(decimal value)
        {
            // Rounds to three decimals with midpoints away from zero: 2.4785 becomes 2.479 and
            // -2.4785 becomes -2.479.
            return Math.Round(value, 3, MidpointRounding.AwayFromZero);
        }
    }
}
