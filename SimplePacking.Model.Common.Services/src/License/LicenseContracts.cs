using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;

namespace SimplePacking.Model.Services.License
{
    /// <summary>
    /// The licence of this client, from the licence server: the devices it covers.
    /// </summary>
    public interface ILicenseService
    {
        Task<Result<LicenseInfo>> GetLicenseInfoAsync(CancellationToken cancellationToken);
    }

    public class LicenseInfo
    {
        public List<Device> Devices { get; set; } = new List<Device>();
    }

    public class Device
    {
        public string DeviceCode { get; set; }
        public string Name { get; set; }
    }
}
