using System;
using SimplePacking.Model.Common.Services.ProductionTasks;

namespace SimplePacking.View.Editor.ProductionTasks
{
    /// <summary>
    /// A product of the project and its plan in the task being edited.
    /// </summary>
    public class ProductionTaskCreationItem
    {
        public int NomenclatureId { get; set; }
        public string ProductName { get; set; }
        public string Gtin { get; set; }
        public ProductionTaskUnit Unit { get; set; }
        public string UnitDisplayName { get; set; }
        public decimal PlanQty { get; set; }
    }

    public class ProductionTaskPlanQtyChangedEventArgs : EventArgs
    {
        public ProductionTaskPlanQtyChangedEventArgs(ProductionTaskCreationItem item)
        {
            Item = item;
        }

        public ProductionTaskCreationItem Item { get; }
    }

    /// <summary>
    /// A row of the production task list.
    /// </summary>
    public class ProductionTaskListItem
    {
    }
}
