/*
 * Registers the desktop program's services and windows in the dependency-injection container and
 * runs its start steps. AddDesktop binds the desktop's own implementations: the services as
 * singletons, one instance for the provider's life, and the forms as transient. AddProgram chains
 * the shared model and presenter registrations with the desktop ones in a single call.
 * Program.Main builds the provider from AddProgram and awaits StartAsync before it resolves the
 * main window, so the logger and the project are set up by the time the window is built.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.Metrics;
using SimplePacking.Model.OperatorWorkplace;
using SimplePacking.Model.OperatorWorkplace.Services.ForProject;
using SimplePacking.Model.OperatorWorkplace.Services.Packing;
using SimplePacking.Model.OperatorWorkplace.Services.PluKeyboard;
using SimplePacking.Model.OperatorWorkplace.Services.Scales;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.OperatorWorkplace;
using SimplePacking.Presenter.OperatorWorkplace.ErrorHandling;
using SimplePacking.View.Base.ErrorHandling;
using SimplePacking.View.OperatorWorkplace.Exchange;
using SimplePacking.View.OperatorWorkplace.Settings;
using SimplePackingDesktop.Forms;
using SimplePackingDesktop.Services.Packing;

namespace SimplePackingDesktop
{
    public static class DesktopRegistration
    {
        /// <summary>
        /// The desktop's own services and windows.
        /// </summary>
        public static IServiceCollection AddDesktop(this IServiceCollection services)
        {
            services.AddSingleton<IAvailableScalesProvider, AvailableScalesProvider>();
            services.AddSingleton<IPackingLabelPrinterFactory, DesktopPackingLabelPrinterFactory>();
            services.AddSingleton<IPackingListSettingsProvider, DesktopPackingListSettingsProvider>();
            services.AddSingleton<IPackingListPreviewService, DesktopPackingListPreviewService>();
            services.AddSingleton<IPackingListPrintService, DesktopPackingListPrintService>();
            services.AddSingleton<IPluUsbScannerFactory, DesktopPluUsbScannerFactory>();
            services.AddSingleton<IWorkStatusPrintMapper, WorkStatusPrintMapper>();
            // Transient: each resolve builds a new form, so a window that was closed and disposed
            // is never handed out again.
            services.AddTransient<IExchangeView, ExchangeForm>();
            services.AddTransient<IExchangeSettingsView, ExchangeSettingsForm>();
            services.AddTransient<MainForm>();
            return services;
        }

        /// <summary>
        /// Every part's registration, as the program builds its container.
        /// </summary>
        public static IServiceCollection AddProgram(this IServiceCollection services)
            => services.AddLogging().AddMetrics().AddCommonServices().AddSpMetrics().AddOperatorWorkplaceModel()
                .AddPresenterBase().AddOperatorWorkplacePresenters().AddDesktop();

        /// <summary>
        /// Databases, the Bs.Logs logger, the version metrics and the current project; gives the
        /// translated error when the project does not load.
        /// </summary>
        public static async Task<ErrorInfo> StartAsync(this System.IServiceProvider services, CancellationToken cancellationToken)
        {
            await CommonServicesRegistration.InitializeDatabasesAsync(services.GetRequiredService<IApplicationData>(), cancellationToken);
            // Points the static Bs.Logs logger at the container's registration, so code that
            // writes through the static logger reaches the same logger as injected code.
            Bs.Logs.Logger.Current = services.GetRequiredService<Bs.Logs.ILogger>();
            services.GetRequiredService<IVersionInfoMetricsExporterService>().Initalize();
            var project = await services.GetRequiredService<ISpbProjectProviderService>().GetSpbProjectAsync(cancellationToken);
            // A failed load gives only its first error, translated for display, and any further
            // errors are dropped. A successful load gives null, which Program takes as nothing to
            // show.
            return project.IsFailed ? ErrorTranslator.Translate(project.Errors.First()) : null;
        }
    }
}
