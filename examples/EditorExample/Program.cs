/*
 * Opens editor dialogs through the real registrations on data seeded here, chosen by the first
 * command-line argument. Main builds the container and installs a Windows Forms synchronization
 * context, so awaits in RunAsync resume on this UI thread. It then starts RunAsync and runs a
 * message loop with no main form. When RunAsync ends, a continuation on the same context exits
 * that loop, and GetResult then rethrows any failure. RunAsync initializes the databases, then for
 * each chosen part writes the data the dialog uses and awaits its presenter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.ProductionTasks;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.Editor;
using SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.Presenter.Editor.ProductionTasks;
using SimplePacking.View.Editor.Impl.HonestSign;
using SimplePacking.View.Editor.Impl.HonestSign.DeviceBalances;

namespace EditorExample
{
    /// <summary>
    /// Opens the editor's controls and dialogs through the real registrations, on data made here:
    /// "balances", "task", "document", or all three in turn.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var services = new ServiceCollection().AddLogging().AddCommonServices().AddPresenterBase().AddEditorPresenters().AddEditorViews();
            using var provider = services.BuildServiceProvider();
            // The windows open from async code, so it runs on this thread's message loop.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // No argument means "all". An unknown word matches no part, so the loop starts and
            // ends without opening a window.
            var run = RunAsync(provider, args.Length > 0 ? args[0] : "all");
            // No continuation option is given, so the exit runs on success and on failure alike.
            // It is posted through the context and runs once Application.Run pumps messages, even
            // if RunAsync has already finished.
            run.ContinueWith(_ => Application.ExitThread(), TaskScheduler.FromCurrentSynchronizationContext());
            Application.Run();
            // The task has finished by this point; GetResult rethrows its exception only after the
            // loop has closed.
            run.GetAwaiter().GetResult();
        }

        private static async Task RunAsync(IServiceProvider provider, string which)
        {
            await CommonServicesRegistration.InitializeDatabasesAsync(provider.GetRequiredService<IApplicationData>(), default);
            var presenters = provider.GetRequiredService<IPresentersFactory>();

            // The parts run one after another. With "all", each dialog opens only after the
            // previous presenter's RunAsync completes.
            if (which == "all" || which == "balances")
            {
                var balances = provider.GetRequiredService<IDeviceMarkingCodesBalanceService>();
                await balances.UpsertSnapshotsAsync(new[]
                {
                    new DeviceCodesRemainingSnapshot { DeviceCode = "DEV-1", CapturedAt = DateTime.Now, Items = new List<DeviceCodesRemainingSnapshotItem>
                    {
                        new DeviceCodesRemainingSnapshotItem { Gtin = "04600000000001", ProductName = "Сыр", Remaining = 120, ExpiringSoon = 10 },
                        new DeviceCodesRemainingSnapshotItem { Gtin = "04600000000002", ProductName = "Масло", Remaining = 15 },
                    } },
                }, default);
                // The watched GTIN has 15 remaining in the snapshot above, under its MinRemaining
                // of 50.
                await balances.SaveWatchSettingsAsync(new DeviceGtinWatchUpdate { DeviceCode = "DEV-1", Gtin = "04600000000002", WatchEnabled = true, MinRemaining = 50 }, default);
                await presenters.CreatePresenter<IDeviceMarkingCodesBalancePresenter>().RunAsync();
            }

            if (which == "all" || which == "task")
            {
                // The licence server's stand-in refuses, so the dialog shows the licence error.
                await presenters.CreatePresenter<IProductionTaskEditPresenter>(new ProductionTask
                {
                    TaskId = Guid.NewGuid().ToString(), DisplayName = "Смена 1", DeviceCode = "DEV-1", CreatedAt = DateTime.Now,
                    Lines = { new ProductionTaskLine { NomenclatureId = 1, ProductName = "Сыр", Gtin = "04600000000001", PlanQty = 100 } }
                }).RunAsync();
            }

            if (which == "all" || which == "document")
            {
                // The product group is stored before the presenter is created, so it is in place
                // when the dialog opens.
                await provider.GetRequiredService<ISettingsService>().PutSettingsAsync(new HonestSignSettings { ProductGroup = "milk" });
                await presenters.CreatePresenter<IPuttingIntoCirculationAddDocumentPresenter>(new PuttingIntoCirculation
                {
                    Gtin = "04600000000001", ProductionDate = DateTime.Today, ProducerINN = "7700000000", OwnerINN = "7700000000",
                    Products = { new PuttingIntoCirculationProduct { UitCode = "0104600000000001215abcde", TnvedCode = "0406105000" } }
                }).RunAsync();
            }
        }
    }
}
