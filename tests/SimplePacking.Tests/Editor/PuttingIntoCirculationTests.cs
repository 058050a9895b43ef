using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.Vetis.Models;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.View.Editor.HonestSign.PuttingIntoCirculation;
using Xunit;

namespace SimplePacking.Tests.Editor
{
    public class PuttingIntoCirculationTests
    {
        private sealed class DocumentDialog : DialogDouble, IPuttingIntoCirculationAddDocumentFormView
        {
            public event EventHandler AddCertificate, DeleteCertificate, AddLicence, DeleteLicence, SendDocument, SelectVsd, ProductionDateChanged, Interacted;
            public string FormCaption { set => Shown.Add(value); }
            public string ProducerINN { get; set; }
            public string OwnerINN { get; set; }
            public string ParticipantINN { get; set; }
            public string ProductionType { get; set; }
            public string TnVed { get; set; }
            public string VsdNumber { get; set; }
            public string Hint { get; private set; }
            public string VsdHint { set => Hint = value; }
            public DateTime ProductionDate { get; set; }
            public List<CertificateDocumentData> Certificates { get; } = new List<CertificateDocumentData>();
            public List<Licence> Licences { get; } = new List<Licence>();
            public List<CertificateType> CertificateTypes { get; } = new List<CertificateType>();
            public List<string> Errors { get; } = new List<string>();
            public bool HasErrors => Errors.Count > 0;
            public CertificateDocumentData GetSelectedCertificate() => Certificates.FirstOrDefault();
            public Licence GetSelectedLicence() => Licences.FirstOrDefault();
            public void RefreshCertificatesGrid() => Errors.Clear();
            public void RefreshLicencesGrid() { }
            public void DisplayFieldForWater(bool visible) { }
            public void ProducerINNSetError(string error) => Errors.Add(error);
            public void OwnerINNSetError(string error) => Errors.Add(error);
            public void ParticipantINNSetError(string error) => Errors.Add(error);
            public void TnVedSetError(string error) => Errors.Add(error);
            public void VsdNumberSetError(string error) => Errors.Add(error);
            public void CertificatesSetError(string error) => Errors.Add(error);
            public void WaterSetError(string error) => Errors.Add(error);
            public void ClearErrors() => Errors.Clear();
            public void Raise(Func<DocumentDialog, EventHandler> pick) => pick(this)?.Invoke(this, EventArgs.Empty);
            public static EventHandler Send(DocumentDialog d) => d.SendDocument;
            public static EventHandler AddCert(DocumentDialog d) => d.AddCertificate;
            public static EventHandler DeleteCert(DocumentDialog d) => d.DeleteCertificate;
        }

        private sealed class VsdDialog : DialogDouble, IVetDocumentSelectView
        {
            public event EventHandler Select;
            public IReadOnlyList<VetDocumentInfo> Documents { get; private set; }
            public VetDocumentInfo SelectedDocument => Documents.Last();
            public void SetDocuments(IReadOnlyList<VetDocumentInfo> documents) { Documents = documents; Select?.Invoke(this, EventArgs.Empty); }
        }

        private const string Gtin = "04600000000001";
        private static readonly DateTime Made = new DateTime(2026, 12, 1);

        private static (TestHost, DocumentDialog) Host(params string[] vsdUuids)
        {
            var view = new DocumentDialog();
            var host = new TestHost(s => s.AddSingleton<IPuttingIntoCirculationAddDocumentFormView>(view).AddTransient<IVetDocumentSelectView, VsdDialog>());
            File.WriteAllText(Path.Combine(host.Directory, "VetisDocuments.json"), JsonConvert.SerializeObject(vsdUuids.Select(u => new VetDocumentInfo
                { Uuid = u, Gtin = Gtin, ProductName = "Сыр", ProductionDate = Made, ExpiryDate = Made.AddMonths(2), ExpiryDatePrecision = VetDatePrecision.Day })));
            var products = new DataTable("Products");
            foreach (var column in new[] { "Name", "GTIN", "ProductGroup", "TNVED" }) products.Columns.Add(column);
            products.Columns.Add("VeterinaryControl", typeof(bool));
            products.Rows.Add("Сыр", Gtin, "milk", "0406105000", true);
            var dataSet = new DataSet("Project");
            dataSet.Tables.Add(products);
            var file = Path.Combine(host.Directory, "project.xml");
            dataSet.WriteXml(file, XmlWriteMode.WriteSchema);
            host.Get<ICurrentProjectService>().Project = new global::Common.Project();
            host.Get<ICurrentProjectService>().Project.Load(file);
            return (host, view);
        }

        private static PuttingIntoCirculation Document(int id = 0) => new PuttingIntoCirculation
        {
            PuttingIntoCirculationId = id, Gtin = Gtin, ProductionDate = Made, ProducerINN = "7700000000", OwnerINN = "7700000000", ParticipantINN = "7700000000",
            Products = { new PuttingIntoCirculationProduct { UitCode = "01" + Gtin + "21AAA" } }
        };

        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        }

        [Fact]
        public async Task OneExactVsdIsChosenAndAValidDocumentIsSentSavedAndResent()
        {
            var (host, view) = Host("11111111-1111-1111-1111-111111111111");
            using (host)
            {
                var run = host.Get<IPresentersFactory>().CreatePresenter<IPuttingIntoCirculationAddDocumentPresenter>(Document()).RunAsync();
                await Until(() => view.VsdNumber != null);
                Assert.Equal(("11111111-1111-1111-1111-111111111111", "ВСД выбран автоматически: Сыр", "0406105000", "OWN_PRODUCTION"), (view.VsdNumber, view.Hint, view.TnVed, view.ProductionType));

                view.Raise(DocumentDialog.AddCert);
                view.Raise(DocumentDialog.Send);
                await Until(() => view.HasErrors);
                Assert.Equal(new[] { "У каждого документа соответствия должны быть вид, номер и дата" }, view.Errors);
                view.Raise(DocumentDialog.DeleteCert);
                view.Raise(DocumentDialog.Send);
                await run;
                Assert.Equal("Документ отправлен", view.Shown.Last());

                using var context = new HonestSignDataContext(host.ApplicationData);
                var stored = context.PuttingIntoCirculations.Include(d => d.Products).Single();
                Assert.Equal(("IN_PROGRESS", "milk", "11111111-1111-1111-1111-111111111111"), (stored.Status.ApiName, stored.ProductGroup, stored.Products.Single().VsdNumber));
                Assert.True(Guid.TryParse(stored.Identifier, out _));

                var resendView = new DocumentDialog();
                var resend = ActivatorUtilitiesCreate(host, resendView, Document(stored.PuttingIntoCirculationId));
                var again = resend.RunAsync();
                await Until(() => resendView.VsdNumber != null);
                resendView.Raise(DocumentDialog.Send);
                await again;
                using var after = new HonestSignDataContext(host.ApplicationData);
                Assert.NotEqual(stored.Identifier, after.PuttingIntoCirculations.Single().Identifier);
                Assert.Equal("Повторная отправка документа ввода в оборот", resendView.Shown.First());
            }
        }

        private static IPuttingIntoCirculationAddDocumentPresenter ActivatorUtilitiesCreate(TestHost host, DocumentDialog view, PuttingIntoCirculation document)
            => (IPuttingIntoCirculationAddDocumentPresenter)ActivatorUtilities.CreateInstance(host.Services,
                typeof(IPuttingIntoCirculationAddDocumentPresenter).Assembly.GetType("SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation.PuttingIntoCirculationAddDocumentPresenter"),
                view, document);

        [Fact]
        public async Task SeveralExactVsdsOpenTheListAndTheChosenOneIsTaken()
        {
            var (host, view) = Host("11111111-1111-1111-1111-111111111111", "22222222-2222-2222-2222-222222222222");
            using (host)
            {
                var run = host.Get<IPresentersFactory>().CreatePresenter<IPuttingIntoCirculationAddDocumentPresenter>(Document()).RunAsync();
                await Until(() => view.VsdNumber != null);
                Assert.Equal("22222222-2222-2222-2222-222222222222", view.VsdNumber);
                view.Close();
                await run;
            }
        }
    }
}
