// Stand-in for TrueAPI, the Honest Sign server that takes the document putting goods into
// circulation. It checks what the server would refuse outright and gives the document a new id.
// Compiled into SimplePacking.Model.Common.Services.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using SimplePacking.Model.Common.Services.HonestSign;
using SimplePacking.Model.Common.Services.HonestSign.Models;

namespace SimplePacking.Model.Common.Services.Stubs
{
    internal class TrueApiStandIn : ITrueApiClient
    {
        public Task<Result<string>> SendIntroduceGoodsAsync(PuttingIntoCirculation document, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(document.ProducerINN) || string.IsNullOrWhiteSpace(document.OwnerINN))
                return Task.FromResult(Result.Fail<string>("TrueAPI: producer_inn and owner_inn are required"));
            if (string.IsNullOrWhiteSpace(document.ProductGroup))
                return Task.FromResult(Result.Fail<string>("TrueAPI: product_group is required"));
            if (document.Products.Count == 0 || document.Products.Any(p => string.IsNullOrWhiteSpace(p.UitCode)))
                return Task.FromResult(Result.Fail<string>("TrueAPI: every product needs its uit_code"));
            return Task.FromResult(Result.Ok(Guid.NewGuid().ToString()));
        }
    }
}
