/*
 * Contract for a view that creates a production task: it takes a device, display name, weight
 * tolerance percent and item rows, raises Create and PlanQtyChanged, and lets its listener fill,
 * enable and relabel its controls.
 */
using SimplePacking.Model.Services.License;
using SimplePacking.View.Base;
using System;

namespace SimplePacking.View.Editor.ProductionTasks
{
    public interface IProductionTaskCreationView : IViewAsync
    {
        event EventHandler Create;
        event EventHandler<ProductionTaskPlanQtyChangedEventArgs> PlanQtyChanged;

        Device SelectedDevice { get; }
        string DisplayName { get; set; }
        decimal WeightTolerancePercent { get; set; }

        void SetDevices(Device[] devices);
        void SetSelectedDevice(Device device);
        void SetDeviceSelectionEnabled(bool enabled);
        void SetItems(ProductionTaskCreationItem[] items);
        void SetCreateEnabled(bool enabled);
        void SetCreateButtonText(string text);
        void SetTitle(string text);
        /// <summary>
        /// Reads back the current item rows, the counterpart of SetItems.
        /// </summary>
        ProductionTaskCreationItem[] GetItems();
    }
}
