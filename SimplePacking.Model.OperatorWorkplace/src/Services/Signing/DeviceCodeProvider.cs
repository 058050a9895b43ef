using System;
using System.Threading;
using System.Threading.Tasks;
using SimplePacking.Model.Common.Services.Settings;

namespace SimplePacking.Model.OperatorWorkplace.Services.Signing
{
    /// <summary>
    /// This station's device code: licence tokens and exchanged codes are bound to it.
    /// </summary>
    public interface IDeviceCodeProvider
    {
        Task<string> GetDevideCodeAsync(CancellationToken ct);
    }

    public class DeviceSettings
    {
        public string DeviceCode { get; set; }
    }

    /// <summary>
    /// The code is made once, on first use, and kept in this station's settings.
    /// </summary>
    internal class DeviceCodeProvider : IDeviceCodeProvider
    {
        private readonly ISettingsService _settingsService;

        public DeviceCodeProvider(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public async Task<string> GetDevideCodeAsync(CancellationToken ct)
        {
            var settings = (await _settingsService.GetSettingsAsync<DeviceSettings>(ct)).Value;
            if (string.IsNullOrEmpty(settings.DeviceCode))
            {
                settings.DeviceCode = Guid.NewGuid().ToString("N").ToUpperInvariant();
                await _settingsService.PutSettingsAsync(settings, ct);
            }

            return settings.DeviceCode;
        }
    }
}
