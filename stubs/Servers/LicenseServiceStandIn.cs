// Stand-in for the maker's licence server, behind ILicenseService. The server can't be had here, so
// the licence is never confirmed: every request is refused as if the server were unreachable.
// Compiled into SimplePacking.Model.Common.Services.
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using SimplePacking.Model.Common.Services.License;
using SimplePacking.Model.Services.License;

namespace SimplePacking.Model.Common.Services.Stubs
{
    internal class LicenseServiceStandIn : ILicenseService
    {
        public Task<Result<LicenseInfo>> GetLicenseInfoAsync(CancellationToken cancellationToken)
            => Task.FromResult(Result.Fail<LicenseInfo>(LicenseServerUnavailableError.Instance));
    }
}
