using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ClosedXML.Excel;
using FluentResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SimplePacking.Model.Common.Services.HonestSign;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.DeviceBalances;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.ProductionTasks;
using SimplePacking.Model.Common.Services.Vetis.Models;
using SimplePacking.Model.Services.License;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.Presenter.Editor.ProductionTasks;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;
using SimplePacking.View.Editor.HonestSign.PuttingIntoCirculation;
using SimplePacking.View.Editor.Impl.HonestSign.DeviceBalances;
using SimplePacking.View.Editor.ProductionTasks;
using Xunit;

namespace SimplePacking.Tests.Editor
{
    /// <summary>
    /// Stands in for the editor's dialogs; ShowAsync completes when the test closes it.
    /// </summary>
    internal class DialogDouble : IAwait
    {
        public List<string> Shown { get; } = new List<string>();
        public TaskCompletionSource<bool> Closed { get; } = new TaskCompletionSource<bool>();
        public System.Threading.CancellationToken CancellationToken => default;
        public Task ShowAsync() => Closed.Task;
        public void Close() => Closed.TrySetResult(true);
        public IAwait Await() => this;
        public IDisposable DisableView() => this;
        public void Dispose() { }
        public void ShowMessage(MessageInfo messageInfo) => Shown.Add(messageInfo.Message);
        public void ShowError(ErrorInfo errorInfo) => Shown.Add(errorInfo.Message);
    }

    internal sealed class TaskDialog : DialogDouble, IProductionTaskCreationView
    {
        public event EventHandler Create;
        public event EventHandler<ProductionTaskPlanQtyChangedEventArgs> PlanQtyChanged;
        public Device SelectedDevice { get; set; }
        public string DisplayName { get; set; }
        public decimal WeightTolerancePercent { get; set; }
        public Device[] Devices { get; private set; }
        public ProductionTaskCreationItem[] Items { get; set; }
        public bool CreateEnabled { get; private set; }
        public void SetDevices(Device[] devices) => Devices = devices;
        public void SetSelectedDevice(Device device) => SelectedDevice = device;
        public void SetDeviceSelectionEnabled(bool enabled) { }
        public void SetItems(ProductionTaskCreationItem[] items) { Items = items; Shown.Add("items"); }
        public void SetCreateEnabled(bool enabled) => CreateEnabled = enabled;
        public void SetCreateButtonText(string text) { }
        public void SetTitle(string text) { }
        public ProductionTaskCreationItem[] GetItems() => Items;
        public void Save() => Create?.Invoke(this, EventArgs.Empty);
        public void Edit(int index, decimal plan) { Items[index].PlanQty = plan; PlanQtyChanged?.Invoke(this, new ProductionTaskPlanQtyChangedEventArgs(Items[index])); }
    }

    internal sealed class LicenceDouble : ILicenseService
    {
        public Task<Result<LicenseInfo>> GetLicenseInfoAsync(System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(Result.Ok(new LicenseInfo { Devices = { new Device { DeviceCode = "DEV1", Name = "Линия 1" } } }));
    }

    public class EditorTests
    {
        private static ProductionTask Task(ProductionTaskStatus status) => new ProductionTask
        {
            Id = 4, TaskId = "T4", DeviceCode = "DEV1", Status = status, DisplayName = "Смена",
            Lines = { new ProductionTaskLine { NomenclatureId = 1, ProductName = "Сыр", PlanQty = 9, FactQty = 3 }, new ProductionTaskLine { NomenclatureId = 2, ProductName = "Масло", PlanQty = 5 },
                new ProductionTaskLine { NomenclatureId = 1, ProductName = "Сыр", PlanQty = 10, FactQty = 4 } }
        };

        [Fact]
        public async Task EditingATaskShowsTheLicenceRefusalAndBehindItKeepsThePlanRules()
        {
            var refused = new TaskDialog();
            using (var guarded = new TestHost(s => s.AddSingleton<IProductionTaskCreationView>(refused)))
                await guarded.Get<IPresentersFactory>().CreatePresenter<IProductionTaskEditPresenter>(Task(ProductionTaskStatus.Draft)).RunAsync();
            Assert.Equal(new[] { "Сервер лицензий недоступен" }, refused.Shown);

            var view = new TaskDialog();
            using var host = new TestHost(s => s.AddSingleton<IProductionTaskCreationView>(view).AddSingleton<ILicenseService>(new LicenceDouble()));
            var factory = host.Get<IPresentersFactory>();
            var draft = factory.CreatePresenter<IProductionTaskEditPresenter>(Task(ProductionTaskStatus.Draft));
            var run = draft.RunAsync();
            Assert.Equal(("Линия 1", "Смена", 3m, true), (view.SelectedDevice.Name, view.DisplayName, view.WeightTolerancePercent, view.CreateEnabled));
            Assert.Equal(new[] { "Масло", "Сыр" }, view.Items.Select(i => i.ProductName).OrderBy(n => n));
            foreach (var i in Enumerable.Range(0, view.Items.Length)) view.Edit(i, 0);
            Assert.False(view.CreateEnabled);
            view.Edit(view.Items.ToList().FindIndex(i => i.NomenclatureId == 1), 12);
            Assert.True(view.CreateEnabled);
            view.Save();
            await run;
            Assert.Equal(new[] { (1, 12m, 4m) }, draft.Result.Lines.Select(l => (l.NomenclatureId, l.PlanQty, l.FactQty)));

            var sentView = new TaskDialog();
            using var sentHost = new TestHost(s => s.AddSingleton<IProductionTaskCreationView>(sentView).AddSingleton<ILicenseService>(new LicenceDouble()));
            var sent = sentHost.Get<IPresentersFactory>().CreatePresenter<IProductionTaskEditPresenter>(Task(ProductionTaskStatus.Sent));
            _ = sent.RunAsync();
            sentView.Items.Single(i => i.NomenclatureId == 2).PlanQty = 0;
            sentView.Save();
            Assert.Null(sent.Result);
            Assert.Equal("План по «Масло» нельзя уменьшить или удалить: задание уже отправлено (было 5)", sentView.Shown.Last());
        }

        [Fact]
        public void SendChecksGiveOneMessagePerField()
        {
            var water = HonestSignProductGroup.All.Single(g => g.IsWater);
            var ok = PuttingIntoCirculationSendChecks.Check("7700000000", "770000000000", "", "CONTRACT_PRODUCTION", "0201100000", Guid.NewGuid().ToString(), true,
                water, new List<CertificateDocumentData>(), new List<Licence> { new Licence { LicenceNumber = "L1", LicenceDate = DateTime.Today } });
            Assert.Equal(new string[7], new[] { ok.ProducerInn, ok.OwnerInn, ok.ParticipantInn, ok.TnVed, ok.Vsd, ok.Certificates, ok.Water });

            var bad = PuttingIntoCirculationSendChecks.Check("77", null, "", "OWN_PRODUCTION", "0201", "", true, water,
                new List<CertificateDocumentData> { new CertificateDocumentData { CertificateType = "CONFORMITY_CERTIFICATE" } }, new List<Licence>());
            Assert.Equal(new[] { "ИНН должен состоять из 10 или 12 цифр", "Укажите ИНН", "Укажите ИНН", "Код ТН ВЭД должен состоять из 10 цифр",
                    "Укажите ВСД: товар подлежит ветеринарному контролю", "У каждого документа соответствия должны быть вид, номер и дата",
                    "Для воды укажите лицензию на пользование недрами: номер и дату" },
                new[] { bad.ProducerInn, bad.OwnerInn, bad.ParticipantInn, bad.TnVed, bad.Vsd, bad.Certificates, bad.Water });

            var notVet = PuttingIntoCirculationSendChecks.Check("7700000000", "7700000000", "7700000000", "OWN_PRODUCTION", "", "typed", false, null, null, null);
            Assert.Equal(("Укажите код ТН ВЭД", (string)null, true), (notVet.TnVed, notVet.Vsd, notVet.ClearVsd));

            Assert.Equal("Срок годности по документу позже срока годности по ВСД (05.2027)",
                VsdExpirationCheck.Check(new DateTime(2027, 6, 1), new DateTime(2027, 5, 20), VetDatePrecision.Month));
            Assert.Null(VsdExpirationCheck.Check(new DateTime(2027, 5, 31), new DateTime(2027, 5, 1), VetDatePrecision.Month));
            Assert.Null(VsdExpirationCheck.Check(new DateTime(2027, 6, 1), new DateTime(2027, 5, 1), VetDatePrecision.Unknown));
        }
    }
}
