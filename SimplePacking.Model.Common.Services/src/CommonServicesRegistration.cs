/*
 * Registers this library's services in the container and prepares its two SQLite databases. Every
 * registration here is a singleton, so the whole application shares one instance of each.
 * InitializeDatabasesAsync works in order: it makes the application directory, creates each
 * database if absent, then brings an older statistics file up to the current schema.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services.Aggregation;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.Config;
using SimplePacking.Model.Common.Services.DataPackage;
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.Font;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.HonestSign;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.Model.Common.Services.Logging;
using SimplePacking.Model.Common.Services.Metrics;
using SimplePacking.Model.Common.Services.ProductionDate;
using SimplePacking.Model.Common.Services.ProductionTasks;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.Common.Services.Signing;
using SimplePacking.Model.Common.Services.Stubs;
using SimplePacking.Model.Common.Services.Vetis;
using SimplePacking.Model.Services.License;

namespace SimplePacking.Model.Common.Services
{
    public static class CommonServicesRegistration
    {
        /// <summary>
        /// Registers this part's services; the metrics come with AddSpMetrics.
        /// </summary>
        public static IServiceCollection AddCommonServices(this IServiceCollection services)
        {
            services.AddSingleton<IApplicationData, ApplicationData.ApplicationData>();
            services.AddSingleton<IConfigFileProvider, ConfigFileProvider>();
            services.AddSingleton<ISettingsService, SettingsService>();
            services.AddSingleton<ICurrentProjectService, CurrentProjectService>();
            services.AddSingleton<IActiveProductionTaskContext, ActiveProductionTaskContext>();
            services.AddSingleton<IProductionDateProvider, ProductionDateProvider>();
            services.AddSingleton<IMarkingCodesService, MarkingCodesService>();
            services.AddSingleton<IAggregationService, AggregationService>();
            services.AddSingleton<IDeviceMarkingCodesBalanceService, DeviceMarkingCodesBalanceService>();
            services.AddSingleton<IVersionInfoMetricsExporterService, VersionInfoMetricsExporterService>();
            services.AddSingleton<IDataPackageService, DataPackageService>();
            // ExchangeChannels is registered once, and both exchange interfaces resolve to that
            // same instance. The flash-drive and file-system channels therefore share one object
            // and its state.
            services.AddSingleton<ExchangeChannels>();
            services.AddSingleton<IFlashDriveExchangeService>(sp => sp.GetRequiredService<ExchangeChannels>());
            services.AddSingleton<IFileSystemExchangeService>(sp => sp.GetRequiredService<ExchangeChannels>());
            services.AddSingleton<IFontService, FontService>();
            services.AddSingleton<ISigningTokenValidatorService, SigningTokenValidatorService>();
            services.AddSingleton<IHonestSignService, HonestSignService>();
            services.AddSingleton<IVetDocumentListCache, VetDocumentListCache>();
            services.AddSingleton<ILicenseService, LicenseServiceStandIn>();
            services.AddSingleton<ITrueApiClient, TrueApiStandIn>();
            services.AddSingleton<IVetisService, VetisServiceStandIn>();
            // Routes the Bs.Logs logging interface to an NLog logger named Bs.Logs, built once on
            // first resolution.
            services.AddSingleton<Bs.Logs.ILogger>(_ => new BsLogToNLogAdapter(NLog.LogManager.GetLogger("Bs.Logs")));
            return services;
        }

        /// <summary>
        /// Creates both databases when absent and upgrades an older statistics database to order
        /// codes.
        /// </summary>
        public static async Task InitializeDatabasesAsync(IApplicationData applicationData, CancellationToken cancellationToken)
        {
            // SQLite creates a missing database file but not missing folders, so the directory
            // must exist first; CreateDirectory does nothing when it already exists.
            System.IO.Directory.CreateDirectory(applicationData.ApplicationDirectory);
            // Each context is disposed before the next one is opened, so the two files are handled
            // one after the other.
            using (var honestSignDataContext = new HonestSignDataContext(applicationData))
            {
                await honestSignDataContext.Database.EnsureCreatedAsync(cancellationToken);
            }

            using (var statisticsDataContext = new StatisticsDataContext(applicationData))
            {
                // Creates Statistics.db with all current tables when the database has none;
                // otherwise the file is left as it is.
                await statisticsDataContext.Database.EnsureCreatedAsync(cancellationToken);
                // EnsureCreated leaves a file that already has tables as it is, so an older file
                // gets the last-printed pointer's table here.
                await statisticsDataContext.Database.ExecuteSqlRawAsync(
                    "CREATE TABLE IF NOT EXISTS LastPrintedMarkingCodes (Gtin TEXT NOT NULL CONSTRAINT PK_LastPrintedMarkingCodes PRIMARY KEY, Code TEXT NULL)",
                    cancellationToken);
                // Runs after the table step, and only when the check reports that the portions
                // table predates order codes, so a fresh or already-upgraded file is left alone.
                if (await AggregationPortionsOrderCodeSchema.IsMigrationRequiredAsync(statisticsDataContext, cancellationToken))
                {
                    await AggregationPortionsOrderCodeSchema.MigrateAsync(statisticsDataContext, cancellationToken);
                }
            }
        }
    }
}
