/*
 * Registers OpenTelemetry metrics export and the feature-usage metrics service in the dependency
 * container. Every meter is subscribed and exported over OTLP as HTTP/protobuf. Each call to
 * AddSpMetrics creates one HttpClient with a Basic authorization header, and the exporter uses
 * that client for every request.
 */
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Editor.Services.Metrics;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using OpenTelemetry.Trace;

namespace SimplePacking.Model.Common.Services.Metrics
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddSpMetrics(this IServiceCollection services)
        {
            var metricsHttpClient = new HttpClient();
            metricsHttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("<metrics-user>:<metrics-password>")));

            services.AddOpenTelemetry()
                .WithMetrics(metrics =>
                {
                    // The "*" wildcard subscribes to every meter, so meters that other services
                    // create through IMeterFactory are exported without listing their names here.
                    metrics.AddMeter("*")
                        .AddOtlpExporter(otlpExporter =>
                        {
                            otlpExporter.Endpoint = new Uri("https://metrics.example:9090/api/v1/otlp/v1/metrics");
                            otlpExporter.Protocol = OtlpExportProtocol.HttpProtobuf;
                            // The factory hands back the same client each time, so every export
                            // request carries the Basic header set above.
                            otlpExporter.HttpClientFactory = () => metricsHttpClient;
                        });


                });

            // It is registered as a singleton, so one gauge cache and one Meter serve the whole
            // container.
            services.AddSingleton<ISpMetricsService, SpMetricsService>();

            return services;
        }
    }
}
