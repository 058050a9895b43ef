// Stand-in for the Vetis (Mercury) server: the received veterinary documents are read from the data
// file VetisDocuments.json in the application folder (a JSON list of VetDocumentInfo) and filtered by
// the request's production dates. Without the file the list is empty.
// Compiled into SimplePacking.Model.Common.Services.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Newtonsoft.Json;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.Vetis;
using SimplePacking.Model.Common.Services.Vetis.Models;

namespace SimplePacking.Model.Common.Services.Stubs
{
    internal class VetisServiceStandIn : IVetisService
    {
        private readonly IApplicationData _applicationData;

        public VetisServiceStandIn(IApplicationData applicationData)
        {
            _applicationData = applicationData;
        }

        public Task<Result<VetDocumentList>> GetVetDocumentListAsync(VetDocumentListFilter filter, CancellationToken cancellationToken)
        {
            var file = Path.Combine(_applicationData.ApplicationDirectory, "VetisDocuments.json");
            var documents = File.Exists(file)
                ? JsonConvert.DeserializeObject<List<VetDocumentInfo>>(File.ReadAllText(file)) ?? new List<VetDocumentInfo>()
                : new List<VetDocumentInfo>();
            return Task.FromResult(Result.Ok(new VetDocumentList
            {
                Documents = documents
                    .Where(d => d.ProductionDate?.Date >= filter.ProductionDateFrom && d.ProductionDate?.Date <= filter.ProductionDateTo)
                    .ToList()
            }));
        }
    }
}
