/*
 * Tests the editor for documents putting products into circulation, each on a temporary host. Host
 * writes a JSON file of VSD records with the given UUIDs and a project file with one
 * veterinary-controlled product, then loads that project. Each test starts the presenter without
 * awaiting it, waits for the DocumentWindow and drives it by button captions and grid cells. The
 * first test covers automatic choice of a single VSD, validation on send, storage of the sent
 * document and a resend that gets a new identifier. The second shows that with two VSDs the
 * selection dialog is used and its last document is taken.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.Vetis.Models;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;
using SimplePacking.View.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.View.Editor.Impl.HonestSign;
using Xunit;

namespace SimplePacking.Tests.Editor
{
    public class PuttingIntoCirculationTests
    {
        /// <summary>
        /// The document window, with its messages kept for the test instead of shown in message boxes.
        /// </summary>
        private sealed class DocumentWindow : PuttingIntoCirculationAddDocumentForm, IPuttingIntoCirculationAddDocumentFormView
        {
            public List<string> Shown { get; } = new List<string>();
            public new void ShowMessage(MessageInfo messageInfo) => Shown.Add(messageInfo.Message);
            public new void ShowError(ErrorInfo errorInfo) => Shown.Add(errorInfo.Message);
            /// <summary>
            /// Finds the button by its exact caption and clicks it, so a changed caption breaks the
            /// test.
            /// </summary>
            public void Click(string button) => UiThread.Find<Button>(this, b => b.Text == button).PerformClick();
            /// <summary>
            /// The hint is the label whose colour is DimGray.
            /// </summary>
            public string Hint => UiThread.Find<Label>(this, l => l.ForeColor == System.Drawing.Color.DimGray).Text;
        }

        /// <summary>
        /// Used as the VSD selection dialog. Setting the documents raises Select at once, and
        /// SelectedDocument is always the last document, so a choice is made without any input.
        /// </summary>
        private sealed class VsdDialog : DialogDouble, IVetDocumentSelectView
        {
            public event EventHandler Select;
            public IReadOnlyList<VetDocumentInfo> Documents { get; private set; }
            public VetDocumentInfo SelectedDocument => Documents.Last();
            public void SetDocuments(IReadOnlyList<VetDocumentInfo> documents) { Documents = documents; Select?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Shared by the VSD records, the project row and every test document, so all of them refer
        /// to the same product.
        /// </summary>
        private const string Gtin = "04600000000001";
        private static readonly DateTime Made = new DateTime(2026, 12, 1);

        private static TestHost Host(params string[] vsdUuids)
        {
            // Both views are transient, so each presenter run gets a fresh window. That is how the
            // resend finds a new DocumentWindow.
            var host = new TestHost(s => s.AddTransient<IPuttingIntoCirculationAddDocumentFormView, DocumentWindow>().AddTransient<IVetDocumentSelectView, VsdDialog>());
            // Each UUID becomes one VSD for the same GTIN and product, produced on Made and
            // expiring two months later with day precision.
            File.WriteAllText(Path.Combine(host.Directory, "VetisDocuments.json"), JsonConvert.SerializeObject(vsdUuids.Select(u => new VetDocumentInfo
                { Uuid = u, Gtin = Gtin, ProductName = "Сыр", ProductionDate = Made, ExpiryDate = Made.AddMonths(2), ExpiryDatePrecision = VetDatePrecision.Day })));
            var products = new DataTable("Products");
            // The string columns are added first and the bool column last, so the Rows.Add values
            // line up as name, GTIN, group milk, TN VED code and veterinary control on.
            foreach (var column in new[] { "Name", "GTIN", "ProductGroup", "TNVED" }) products.Columns.Add(column);
            products.Columns.Add("VeterinaryControl", typeof(bool));
            products.Rows.Add("Сыр", Gtin, "milk", "0406105000", true);
            var dataSet = new DataSet("Project");
            dataSet.Tables.Add(products);
            var file = Path.Combine(host.Directory, "project.xml");
            // Writing the schema with the data keeps the bool column's type when the project loads
            // the file.
            dataSet.WriteXml(file, XmlWriteMode.WriteSchema);
            // A fresh project is set on the current project service before it loads the file, so
            // the presenter sees this product table.
            host.Get<ICurrentProjectService>().Project = new global::Common.Project();
            host.Get<ICurrentProjectService>().Project.Load(file);
            return host;
        }

        /// <summary>
        /// Builds a document with the test GTIN and date, three equal ten-digit INNs and one
        /// product whose code embeds the GTIN. Passing a stored id opens that document for
        /// resending.
        /// </summary>
        private static PuttingIntoCirculation Document(int id = 0) => new PuttingIntoCirculation
        {
            PuttingIntoCirculationId = id, Gtin = Gtin, ProductionDate = Made, ProducerINN = "7700000000", OwnerINN = "7700000000", ParticipantINN = "7700000000",
            Products = { new PuttingIntoCirculationProduct { UitCode = "01" + Gtin + "21AAA" } }
        };

        [Fact]
        public void OneExactVsdIsChosenAndAValidDocumentIsSentSavedAndResent() => UiThread.Run(async () =>
        {
            using var host = Host("11111111-1111-1111-1111-111111111111");
            var run = UiThread.Start(host.Get<IPresentersFactory>().CreatePresenter<IPuttingIntoCirculationAddDocumentPresenter>(Document()).RunAsync);
            var view = await UiThread.Window<DocumentWindow>();
            // The VSD is filled in after the window opens, so the test polls until the number
            // appears.
            await UiThread.Until(() => view.VsdNumber != "");
            // With one record, its UUID is taken and the hint reports an automatic choice. The TN
            // VED code comes from the project row, and the production type is OWN_PRODUCTION.
            Assert.Equal(("11111111-1111-1111-1111-111111111111", "ВСД выбран автоматически: Сыр", "0406105000", "OWN_PRODUCTION"), (view.VsdNumber, view.Hint, view.TnVed, view.ProductionType));

            // Adds an empty certificate row, so the first send fails validation and shows errors.
            view.Click("Добавить");
            view.Click("Отправить");
            await UiThread.Until(() => view.HasErrors);
            var certificates = UiThread.Find<DataGridView>(view);
            // Filling in the type and number of the certificate row clears the errors, so the
            // second send goes through.
            certificates[0, 0].Value = "CONFORMITY_CERTIFICATE";
            UiThread.Type(certificates, 1, 0, "N1");
            Assert.False(view.HasErrors);
            view.Click("Отправить");
            await run;
            Assert.Equal("Документ отправлен", view.Shown.Last());

            // A fresh context reads what the presenter stored: status IN_PROGRESS, the product
            // group from the project, the VSD on the product, and an identifier that parses as a
            // GUID.
            using var context = new HonestSignDataContext(host.ApplicationData);
            var stored = context.PuttingIntoCirculations.Include(d => d.Products).Single();
            Assert.Equal(("IN_PROGRESS", "milk", "11111111-1111-1111-1111-111111111111"), (stored.Status.ApiName, stored.ProductGroup, stored.Products.Single().VsdNumber));
            Assert.True(Guid.TryParse(stored.Identifier, out _));

            // Opening the stored id starts a resend. The window title changes, and sending again
            // replaces the stored identifier.
            var again = UiThread.Start(host.Get<IPresentersFactory>().CreatePresenter<IPuttingIntoCirculationAddDocumentPresenter>(Document(stored.PuttingIntoCirculationId)).RunAsync);
            var resendView = await UiThread.Window<DocumentWindow>();
            await UiThread.Until(() => resendView.VsdNumber != "");
            Assert.Equal("Повторная отправка документа ввода в оборот", resendView.Text);
            resendView.Click("Отправить");
            await again;
            using var after = new HonestSignDataContext(host.ApplicationData);
            Assert.NotEqual(stored.Identifier, after.PuttingIntoCirculations.Single().Identifier);
        });

        [Fact]
        public void SeveralExactVsdsOpenTheListAndTheChosenOneIsTaken() => UiThread.Run(async () =>
        {
            using var host = Host("11111111-1111-1111-1111-111111111111", "22222222-2222-2222-2222-222222222222");
            var run = UiThread.Start(host.Get<IPresentersFactory>().CreatePresenter<IPuttingIntoCirculationAddDocumentPresenter>(Document()).RunAsync);
            var view = await UiThread.Window<DocumentWindow>();
            await UiThread.Until(() => view.VsdNumber != "");
            // With two records, VsdDialog returns the last one, so the 2222 UUID shows that the
            // list was used.
            Assert.Equal("22222222-2222-2222-2222-222222222222", view.VsdNumber);
            // No send is made, so closing the window is what lets the run finish.
            view.Close();
            await run;
        });
    }
}
