/*
 * Registers the exchange and exchange-settings presenters, the exchange runner and the exchange
 * guard. The guard is a singleton, so every transiently created ExchangeRunner shares one running
 * flag.
 */
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.OperatorWorkplace.Exchange;
using SimplePacking.Presenter.OperatorWorkplace.Settings;

namespace SimplePacking.Presenter.OperatorWorkplace;

public static class OperatorWorkplacePresenterRegistration
{
    public static IServiceCollection AddOperatorWorkplacePresenters(this IServiceCollection services)
    {
        services.AddSingleton<IExchangeGuard, ExchangeGuard>();
        services.AddTransient<ExchangeRunner>();
        services.AddPresenter<IExchangePresenter, ExchangePresenter>();
        services.AddPresenter<IExchangeSettingsPresenter, ExchangeSettingsPresenter>();
        return services;
    }
}
