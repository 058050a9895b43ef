/*
 * Contract for a list view of production tasks that shows the list it is given and raises create,
 * edit, delete, sync and selection events.
 */
using SimplePacking.View.Base;
using System;

namespace SimplePacking.View.Editor.ProductionTasks
{
    public interface IProductionTasksView : IViewAsync
    {
        event EventHandler Create;
        event EventHandler Edit;
        event EventHandler Delete;
        event EventHandler Sync;
        event EventHandler SelectionChanged;

        void LoadProductionTasks(ProductionTaskListItem[] tasks);
        void SetEditEnabled(bool enabled);
        void SetDeleteEnabled(bool enabled);
        void SetSyncEnabled(bool enabled);
        ProductionTaskListItem GetSelectedProductionTask();
        /// <summary>
        /// Asks the user to confirm a deletion and returns the answer as a bool.
        /// </summary>
        bool ConfirmDelete(string message, string title);
    }
}
