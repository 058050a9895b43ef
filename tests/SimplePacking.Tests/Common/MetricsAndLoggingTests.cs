/*
 * Checks two paths: metrics with their client tag, and Bs.Logs messages routed into NLog. A
 * MeterListener on two meters turns every int measurement into a "name value tags" string, so the
 * feature-use counter and the app-info measurement can be matched as text, including the client
 * value taken from the client provider. NLog is then pointed at an in-memory target, and each
 * Bs.Logs message type is sent through the injected logger to check the NLog level it lands at.
 * The logging configuration is cleared in finally, so later tests do not write into this target.
 */
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using NLog.Config;
using NLog.Targets;
using SimplePacking.Model.Common.Services.Metrics;
using SimplePacking.Model.Editor.Services.Metrics;
using Xunit;

namespace SimplePacking.Tests.Common
{
    public class MetricsAndLoggingTests
    {
        [Fact]
        public async Task FeatureUseAndAppInfoAreRecordedWithTheClientTagAndBsLogsMessagesGoToNLogAtTheirLevels()
        {
            using var host = new TestHost();
            var recorded = new List<string>();
            using var listener = new MeterListener
            {
                InstrumentPublished = (instrument, l) =>
                {
                    // Only instruments from these two meters are enabled, so measurements from any
                    // other meter in the process never reach the recorded list.
                    if (instrument.Meter.Name == "SpMetricsService" || instrument.Meter.Name == "VersionInfoMetricsExporterService")
                        l.EnableMeasurementEvents(instrument);
                }
            };
            listener.SetMeasurementEventCallback<int>((instrument, value, tags, state)
                => recorded.Add($"{instrument.Name} {value} {string.Join(",", tags.ToArray().Select(t => t.Key + "=" + t.Value))}"));
            listener.Start();

            await host.Get<ISpMetricsService>().RegisterFeatureUsingAsync("sp.exchange", default, new KeyValuePair<string, object>("mode", "flash"));
            host.Get<IVersionInfoMetricsExporterService>().Initalize();
            // Polls observable instruments so their current values pass through the callback
            // before the assertions run.
            listener.RecordObservableInstruments();

            var client = await host.Get<ISpClientProvider>().GetSpClientAsync(default);
            Assert.Contains($"sp.exchange 1 client={client},mode=flash", recorded);
            Assert.Contains($"sp.app_info 1 ver={host.ApplicationData.Version},app=SimplePackingDesktop,client={client}", recorded);

            var memory = new MemoryTarget { Layout = "${level} ${message}" };
            var configuration = new LoggingConfiguration();
            configuration.AddRuleForAllLevels(memory);
            LogManager.Configuration = configuration;
            try
            {
                var logger = host.Get<Bs.Logs.ILogger>();
                foreach (var type in new[] { Bs.Logs.Logger.MessageType.Error, Bs.Logs.Logger.MessageType.Info, Bs.Logs.Logger.MessageType.Warning, Bs.Logs.Logger.MessageType.Success })
                    logger.OutMessage(type, type.ToString());
                // Warning maps to Warn and Success maps to Trace; the other types keep their own
                // names.
                Assert.Equal(new[] { "Error Error", "Info Info", "Warn Warning", "Trace Success" }, memory.Logs);
            }
            finally
            {
                // LogManager configuration is global, so it is reset even when an assertion above
                // throws.
                LogManager.Configuration = null;
            }
        }
    }
}
