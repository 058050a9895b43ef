/*
 * Publishes an application-info metric. Once Initalize is called, an observable gauge named
 * sp.app_info reports the constant 1 whenever metrics are collected. The reading is tagged with
 * the application version, the application name and the client name. Nothing is exported until
 * Initalize has run.
 */
using SimplePacking.Model.Common.Services.ApplicationData;
using System.Diagnostics;
using System.Diagnostics.Metrics;

namespace SimplePacking.Model.Common.Services.Metrics;

internal class VersionInfoMetricsExporterService : IVersionInfoMetricsExporterService
{
    readonly Meter _meter;
    readonly IApplicationData _applicationData;
    readonly ISpClientProvider _spClientProvider;

    public VersionInfoMetricsExporterService(IMeterFactory meterFactory, IApplicationData applicationData, ISpClientProvider spClientProvider)
    {
        _meter = meterFactory.Create("VersionInfoMetricsExporterService");
        _applicationData = applicationData;
        _spClientProvider = spClientProvider;
    }

    public void Initalize()
    {
        // The gauge is created only here, so calling Initalize again registers a second instrument
        // with the same name.
        _meter.CreateObservableGauge<int>("sp.app_info", MeasureAppInfo);
    }

    Measurement<int> MeasureAppInfo()
    {
        // The value is always 1. The useful information is carried in the tags.
        const int measurement = 1;
        TagList tag = new();
        tag.Add("ver", _applicationData.Version.ToString());
        tag.Add("app", _applicationData.Name);
        // The callback is synchronous, so the asynchronous client lookup is waited on here and
        // blocks collection until it returns.
        tag.Add("client", _spClientProvider.GetSpClientAsync(default).GetAwaiter().GetResult());


        return new(measurement, in tag);
    }

}
