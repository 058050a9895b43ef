/*
 * Supplies the metrics client identifier by forwarding the call and its cancellation token to the
 * device code provider, so the value is whatever device code that provider returns.
 */
using System.Threading;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.Metrics;

namespace SimplePacking.Model.OperatorWorkplace.Services.Signing
{
    /// <summary>
    /// The station reports its metrics under its device code.
    /// </summary>
    internal class DeviceSpClientProvider : ISpClientProvider
    {
        private readonly IDeviceCodeProvider _deviceCodeProvider;

        public DeviceSpClientProvider(IDeviceCodeProvider deviceCodeProvider)
        {
            _deviceCodeProvider = deviceCodeProvider;
        }

        public Task<string> GetSpClientAsync(CancellationToken ct) => _deviceCodeProvider.GetDevideCodeAsync(ct);
    }
}
