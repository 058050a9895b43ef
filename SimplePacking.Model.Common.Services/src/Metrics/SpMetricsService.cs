/*
 * Records feature-usage events as OpenTelemetry gauge measurements. Each feature name gets its own
 * int gauge, created on first use and cached under a lock, so concurrent callers share one
 * instrument per name. Every recording has the value 1. Its tags start with the current client
 * name, fetched asynchronously from ISpClientProvider, followed by the caller's own tags.
 */
using SimplePacking.Model.Editor.Services.Metrics;
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SimplePacking.Model.Common.Services.Metrics
{
    internal class SpMetricsService : ISpMetricsService
    {
        readonly Meter _meter;
        readonly ISpClientProvider _spClientProvider;

        public SpMetricsService(IMeterFactory meterFactory, ISpClientProvider spClientProvider)
        {
            _meter = meterFactory.Create("SpMetricsService");
            _spClientProvider = spClientProvider;
        }

        /// <summary>
        /// The cache is keyed by feature name, and gauges are never removed from it. Reads and
        /// writes go only through _featureUsingGaugesLock.
        /// </summary>
        readonly Dictionary<string, Gauge<int>> _featureUsingGauges = new ();
        readonly object _featureUsingGaugesLock = new ();
        public async Task RegisterFeatureUsingAsync(string featureName, CancellationToken ct, params KeyValuePair<string, object>[] featureUsingParams)
        {
            Gauge<int> featureUsingGauge;
            lock (_featureUsingGaugesLock)
            {
                // The lookup and insert sit in one lock, so two first calls for the same name
                // cannot each create a gauge.
                if (!_featureUsingGauges.TryGetValue(featureName, out featureUsingGauge))
                {
                    featureUsingGauge = _meter.CreateGauge<int>(featureName);
                    _featureUsingGauges[featureName] = featureUsingGauge;
                }
            }

            // The client name is awaited after the lock is released, because a lock block cannot
            // contain an await.
            var additionalParams = await GetAdditionalParams(ct);

            // The client tag always comes first, followed by the caller's tags in the order given.
            featureUsingGauge.Record(1, additionalParams.Concat(featureUsingParams).ToArray());
        }

        async Task<KeyValuePair<string, object>[]> GetAdditionalParams(CancellationToken ct)
        {
            var clientName = await _spClientProvider.GetSpClientAsync(ct);

            return [new("client", clientName)];
        }
    }
}
