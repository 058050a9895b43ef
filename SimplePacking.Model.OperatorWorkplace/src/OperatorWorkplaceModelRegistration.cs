/*
 * Registers the operator workplace services in the container, all as singletons.
 * SpbProjectProviderService is created once under its own class. That one instance is then exposed
 * both as the project provider and as the monitor that SettingsService notifies when
 * SpbProjectSettings are saved.
 */
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.OperatorWorkplace.Services.ForProject;
using SimplePacking.Model.OperatorWorkplace.Services.Signing;
using SimplePacking.Model.OperatorWorkplace.Services.ProductionTasks;

namespace SimplePacking.Model.OperatorWorkplace
{
    public static class OperatorWorkplaceModelRegistration
    {
        public static IServiceCollection AddOperatorWorkplaceModel(this IServiceCollection services)
        {
            services.AddSingleton<IDeviceCodeProvider, DeviceCodeProvider>();
            // When a single ISpClientProvider is resolved, this device-based one replaces any
            // registered earlier, because the last registration wins.
            services.AddSingleton<SimplePacking.Model.Common.Services.Metrics.ISpClientProvider, DeviceSpClientProvider>();
            services.AddSingleton<IProductionTaskExchangeService, ProductionTaskExchangeService>();
            services.AddSingleton<ISpbProjectLoaderService, SpbProjectLoaderService>();
            // One instance under both interfaces, so a settings change clears the cache callers read.
            services.AddSingleton<SpbProjectProviderService>();
            services.AddSingleton<ISpbProjectProviderService>(sp => sp.GetRequiredService<SpbProjectProviderService>());
            services.AddSingleton<ISettingsMonitor<SpbProjectSettings>>(sp => sp.GetRequiredService<SpbProjectProviderService>());
            return services;
        }
    }
}
