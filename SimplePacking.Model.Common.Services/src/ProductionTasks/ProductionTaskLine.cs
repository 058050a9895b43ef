/*
 * Entity for one line of a production task, mapped with data annotations. Id is the key, and
 * ProductionTaskId is the foreign key to the task that owns the line. Each line holds the
 * product's identifiers, its unit, the planned quantity and the fact accumulated so far, which
 * ProductionTaskCompletionEvaluator compares.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SimplePacking.Model.Common.Services.ProductionTasks
{
    /// <summary>
    /// Строка производственного задания.
    /// </summary>
    public class ProductionTaskLine
    {
        [Key]
        public int Id { get; set; }

        public int ProductionTaskId { get; set; }

        [ForeignKey(nameof(ProductionTaskId))]
        public ProductionTask ProductionTask { get; set; }

        /// <summary>
        /// Идентификатор номенклатуры.
        /// </summary>
        public int NomenclatureId { get; set; }

        public string Gtin { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Pieces selects exact-count checks in the evaluator, and any other value is handled as
        /// weight with the tolerance range.
        /// </summary>
        public ProductionTaskUnit Unit { get; set; }

        /// <summary>
        /// Плановое количество.
        /// </summary>
        public decimal PlanQty { get; set; }

        /// <summary>
        /// Накопленное фактическое количество.
        /// </summary>
        public decimal FactQty { get; set; }
    }
}
