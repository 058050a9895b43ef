/*
 * Registers the editor's dialogs in the dependency injection container as transient services, so
 * each resolution builds a new form. The balances control has no window of its own, so resolving
 * it creates a host window, puts the control inside it docked to fill, and returns the control.
 */
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Presenter.Base;
using SimplePacking.View.Base;
using SimplePacking.View.Editor.HonestSign.DeviceBalances;
using SimplePacking.View.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.View.Editor.Impl.HonestSign.DeviceBalances;
using SimplePacking.View.Editor.ProductionTasks;

namespace SimplePacking.View.Editor.Impl.HonestSign
{
    public static class EditorViewsRegistration
    {
        /// <summary>
        /// The editor's windows, and the balances control in a window of its own.
        /// </summary>
        public static IServiceCollection AddEditorViews(this IServiceCollection services)
        {
            services.AddTransient<IProductionTaskCreationView, ProductionTaskCreationForm>();
            services.AddTransient<IPuttingIntoCirculationAddDocumentFormView, PuttingIntoCirculationAddDocumentForm>();
            services.AddTransient<IVetDocumentSelectView, VetDocumentSelectForm>();
            // Each resolution makes a new titled window 1200 by 700 pixels in size.
            services.AddTransient<IUserControlView>(_ => new FormViewBase { Text = Resource.DeviceMarkingCodesBalance_Title, Size = new System.Drawing.Size(1200, 700) });
            services.AddTransient<IDeviceMarkingCodesBalanceView>(sp =>
            {
                // The host is reached afterwards only through the view that this factory returns.
                var host = sp.GetRequiredService<IUserControlView>();
                var view = new DeviceMarkingCodesBalanceView(host) { Dock = DockStyle.Fill };
                ((Control)host).Controls.Add(view);
                return view;
            });
            services.AddPresenter<IDeviceMarkingCodesBalancePresenter, DeviceMarkingCodesBalancePresenter>();
            return services;
        }
    }
}
