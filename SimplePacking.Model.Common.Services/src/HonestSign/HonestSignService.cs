/*
 * Sends putting-into-circulation documents through an ITrueApiClient and keeps those documents and
 * issue-order names in the Honest Sign database. Each database method opens its own
 * HonestSignDataContext and disposes it before returning, so tracked entities never outlive a
 * call. Callers hand in documents that no context tracks and get plain values back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Microsoft.EntityFrameworkCore;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.Models;

namespace SimplePacking.Model.Common.Services.HonestSign
{
    public interface IHonestSignService
    {
        /// <summary>
        /// Sends the document to TrueAPI; gives the document id TrueAPI assigned.
        /// </summary>
        Task<Result<string>> SendPuttingIntoCirculationDocumentAsync(PuttingIntoCirculation document, CancellationToken cancellationToken);
        Task AddPuttingIntoCirculationDocumentToDatabaseAsync(PuttingIntoCirculation document, CancellationToken cancellationToken);
        Task UpdatePuttingIntoCirculationDocumentInDatabaseAsync(PuttingIntoCirculation document, CancellationToken cancellationToken);
        Task<IReadOnlyDictionary<int, string>> GetBulkIssueOrderFriendlyNamesByIdsAsync(IEnumerable<int> ids, CancellationToken cancellationToken);
    }

    /// <summary>
    /// TrueAPI, the Honest Sign server.
    /// </summary>
    internal interface ITrueApiClient
    {
        Task<Result<string>> SendIntroduceGoodsAsync(PuttingIntoCirculation document, CancellationToken cancellationToken);
    }

    internal class HonestSignService : IHonestSignService
    {
        private readonly IApplicationData _applicationData;
        private readonly ITrueApiClient _trueApiClient;

        public HonestSignService(IApplicationData applicationData, ITrueApiClient trueApiClient)
        {
            _applicationData = applicationData;
            _trueApiClient = trueApiClient;
        }

        /// <summary>
        /// Delegates straight to the client and does not touch the database.
        /// </summary>
        public Task<Result<string>> SendPuttingIntoCirculationDocumentAsync(PuttingIntoCirculation document, CancellationToken cancellationToken)
            => _trueApiClient.SendIntroduceGoodsAsync(document, cancellationToken);

        public async Task AddPuttingIntoCirculationDocumentToDatabaseAsync(PuttingIntoCirculation document, CancellationToken cancellationToken)
        {
            using var dataContext = new HonestSignDataContext(_applicationData);
            // Add tracks the whole graph of products, certificates, licences and the owned status.
            // SaveChanges then inserts all of it and writes the generated ids back into the given
            // objects.
            dataContext.PuttingIntoCirculations.Add(document);
            await dataContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// The stored document takes the given one's values; its products are replaced.
        /// </summary>
        public async Task UpdatePuttingIntoCirculationDocumentInDatabaseAsync(PuttingIntoCirculation document, CancellationToken cancellationToken)
        {
            using var dataContext = new HonestSignDataContext(_applicationData);
            // FirstAsync throws InvalidOperationException when no stored document has this id.
            var stored = await dataContext.PuttingIntoCirculations
                .Include(d => d.Products).ThenInclude(p => p.CertificateDocumentDatas)
                .Include(d => d.Products).ThenInclude(p => p.Licences)
                .FirstAsync(d => d.PuttingIntoCirculationId == document.PuttingIntoCirculationId, cancellationToken);
            // The old certificates, licences and products are all marked for deletion; the new
            // ones built below are inserted in the same SaveChanges.
            dataContext.RemoveRange(stored.Products.SelectMany(p => p.CertificateDocumentDatas));
            dataContext.RemoveRange(stored.Products.SelectMany(p => p.Licences));
            dataContext.RemoveRange(stored.Products);
            // SetValues copies scalar properties by name. The key matches because the row was
            // loaded by that id, and navigations such as Products and the owned Status are left
            // alone.
            dataContext.Entry(stored).CurrentValues.SetValues(document);
            // A new owned instance carrying only ApiName replaces the tracked one, so the caller's
            // status object is never attached to this context.
            stored.Status = document.Status == null ? null : new DocumentStatus { ApiName = document.Status.ApiName };
            // Fresh objects without ids are built in place of the caller's, so they are inserted
            // as new rows and the caller's instances stay untracked.
            stored.Products = document.Products.Select(p => new PuttingIntoCirculationProduct
            {
                UitCode = p.UitCode, VeterinaryControl = p.VeterinaryControl, TnvedCode = p.TnvedCode, VsdNumber = p.VsdNumber,
                CertificateDocumentDatas = p.CertificateDocumentDatas.Select(c => new CertificateDocumentData
                    { CertificateType = c.CertificateType, CertificateNumber = c.CertificateNumber, CertificateDate = c.CertificateDate, WellNumber = c.WellNumber }).ToList(),
                Licences = p.Licences.Select(l => new Licence { LicenceNumber = l.LicenceNumber, LicenceDate = l.LicenceDate }).ToList(),
            }).ToList();
            await dataContext.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// An order is named by its number, device and date.
        /// </summary>
        public async Task<IReadOnlyDictionary<int, string>> GetBulkIssueOrderFriendlyNamesByIdsAsync(IEnumerable<int> ids, CancellationToken cancellationToken)
        {
            // The ids are materialised once so that Contains translates to SQL IN. Duplicate ids
            // do no harm, and ids with no matching order are simply absent from the dictionary.
            var wanted = ids.ToList();
            using var dataContext = new HonestSignDataContext(_applicationData);
            var orders = await dataContext.IssueOrders.AsNoTracking().Include(o => o.Device)
                .Where(o => wanted.Contains(o.IssueOrderId)).ToListAsync(cancellationToken);
            return orders.ToDictionary(o => o.IssueOrderId, o => $"№{o.IssueOrderId} {o.Device?.Name} {o.CreationDate:dd.MM.yyyy}".Replace("  ", " "));
        }
    }
}
