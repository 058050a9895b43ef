using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SimplePacking.Model.Editor.Services.Metrics
{
    public interface ISpMetricsService
    {
        Task RegisterFeatureUsingAsync(string featureName, CancellationToken ct, params KeyValuePair<string, object>[] featureUsingParams);
    }
}

namespace SimplePacking.Model.Common.Services.Metrics
{
    /// <summary>
    /// Name of the client this program runs for, tagged on every metric.
    /// </summary>
    public interface ISpClientProvider
    {
        Task<string> GetSpClientAsync(CancellationToken ct);
    }

    public interface IVersionInfoMetricsExporterService
    {
        void Initalize();
    }
}
