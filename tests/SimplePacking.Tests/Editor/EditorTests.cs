/*
 * Tests the production task editor and the send-time field checks. DialogDouble, TaskWindow and
 * LicenceDouble replace a dialog, the real task form's message boxes and the licence service, so
 * texts are collected in lists. The editing test runs three passes, each on its own TestHost.
 * Without the licence double, the presenter only reports a licence refusal. With it, a draft shows
 * duplicate nomenclature lines as one item, disables saving while every plan is zero and saves
 * only the nonzero line. A sent task refuses a lowered plan and yields no result. The second test
 * calls the static check classes directly and compares one message per field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using FluentResults;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services.HonestSign;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.ProductionTasks;
using SimplePacking.Model.Common.Services.Vetis.Models;
using SimplePacking.Model.Services.License;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.Editor.ProductionTasks;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;
using SimplePacking.View.Editor.Impl.HonestSign;
using SimplePacking.View.Editor.ProductionTasks;
using Xunit;

namespace SimplePacking.Tests.Editor
{
    /// <summary>
    /// Stands in for the editor's dialogs; ShowAsync completes when the test closes it.
    /// </summary>
    internal class DialogDouble : IAwait
    {
        /// <summary>
        /// Every message and error text shown is appended here in order, so a test can compare the
        /// whole sequence.
        /// </summary>
        public List<string> Shown { get; } = new List<string>();
        /// <summary>
        /// ShowAsync returns this task, so a presenter awaiting the dialog stays suspended until
        /// Close sets the result. TrySetResult lets a repeated Close do nothing instead of
        /// throwing.
        /// </summary>
        public TaskCompletionSource<bool> Closed { get; } = new TaskCompletionSource<bool>();
        public System.Threading.CancellationToken CancellationToken => default;
        public Task ShowAsync() => Closed.Task;
        public void Close() => Closed.TrySetResult(true);
        /// <summary>
        /// Await and DisableView both return the double itself, so disposing what they return calls
        /// the empty Dispose.
        /// </summary>
        public IAwait Await() => this;
        public IDisposable DisableView() => this;
        public void Dispose() { }
        public void ShowMessage(MessageInfo messageInfo) => Shown.Add(messageInfo.Message);
        public void ShowError(ErrorInfo errorInfo) => Shown.Add(errorInfo.Message);
    }

    /// <summary>
    /// The task window, with its messages kept for the test instead of shown in message boxes.
    /// </summary>
    internal sealed class TaskWindow : ProductionTaskCreationForm, IProductionTaskCreationView
    {
        public List<string> Shown { get; } = new List<string>();
        /// <summary>
        /// The new modifier hides the form's own members. The interface is listed again on this
        /// class, so calls made through IProductionTaskCreationView are re-mapped to these members
        /// and land in Shown.
        /// </summary>
        public new void ShowMessage(MessageInfo messageInfo) => Shown.Add(messageInfo.Message);
        public new void ShowError(ErrorInfo errorInfo) => Shown.Add(errorInfo.Message);
    }

    internal sealed class LicenceDouble : ILicenseService
    {
        /// <summary>
        /// Always succeeds with one licensed device, DEV1, whose name the editor shows as the
        /// selected device.
        /// </summary>
        public Task<Result<LicenseInfo>> GetLicenseInfoAsync(System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(Result.Ok(new LicenseInfo { Devices = { new Device { DeviceCode = "DEV1", Name = "Линия 1" } } }));
    }

    public class EditorTests
    {
        /// <summary>
        /// Builds task T4 on DEV1 with three lines: two for NomenclatureId 1 (plans 9 and 10, facts
        /// 3 and 4) and one for NomenclatureId 2 (plan 5, no fact). Only the status varies between
        /// calls.
        /// </summary>
        private static ProductionTask Task(ProductionTaskStatus status) => new ProductionTask
        {
            Id = 4, TaskId = "T4", DeviceCode = "DEV1", Status = status, DisplayName = "Смена",
            Lines = { new ProductionTaskLine { NomenclatureId = 1, ProductName = "Сыр", PlanQty = 9, FactQty = 3 }, new ProductionTaskLine { NomenclatureId = 2, ProductName = "Масло", PlanQty = 5 },
                new ProductionTaskLine { NomenclatureId = 1, ProductName = "Сыр", PlanQty = 10, FactQty = 4 } }
        };

        [Fact]
        public void EditingATaskShowsTheLicenceRefusalAndBehindItKeepsThePlanRules() => UiThread.Run(async () =>
        {
            var refused = new TaskWindow();
            // This host gets no licence double, so the run ends after showing only the licence
            // refusal. The using block disposes this host before the next pass.
            using (var guarded = new TestHost(s => s.AddSingleton<IProductionTaskCreationView>(refused)))
                await guarded.Get<IPresentersFactory>().CreatePresenter<IProductionTaskEditPresenter>(Task(ProductionTaskStatus.Draft)).RunAsync();
            Assert.Equal(new[] { "Сервер лицензий недоступен" }, refused.Shown);

            var view = new TaskWindow();
            using var host = new TestHost(s => s.AddSingleton<IProductionTaskCreationView>(view).AddSingleton<ILicenseService>(new LicenceDouble()));
            var draft = host.Get<IPresentersFactory>().CreatePresenter<IProductionTaskEditPresenter>(Task(ProductionTaskStatus.Draft));
            // The run is kept as a pending task and awaited only after Save ends it. Controls are
            // touched only once the window is found.
            var run = UiThread.Start(draft.RunAsync);
            await UiThread.Window<TaskWindow>();
            var grid = UiThread.Find<DataGridView>(view);
            var save = UiThread.Find<Button>(view);
            var items = grid.Rows.Cast<DataGridViewRow>().Select(r => (ProductionTaskCreationItem)r.DataBoundItem).ToList();
            // The form takes the device name from the licence and the display name from the task,
            // shows a 3 percent tolerance and starts with saving enabled.
            Assert.Equal(("Линия 1", "Смена", 3m, true), (view.SelectedDevice.Name, view.DisplayName, view.WeightTolerancePercent, save.Enabled));
            // The three task lines appear as two grid items, because both lines with
            // NomenclatureId 1 are shown once.
            Assert.Equal(new[] { "Масло", "Сыр" }, items.Select(i => i.ProductName).OrderBy(n => n));
            // Typing 0 into column 3 of every row sets all plans to zero, which must disable
            // saving.
            foreach (var i in Enumerable.Range(0, items.Count)) UiThread.Type(grid, 3, i, "0");
            Assert.False(save.Enabled);
            // Setting only nomenclature 1 to 12 enables saving again, while nomenclature 2 stays
            // at 0.
            UiThread.Type(grid, 3, items.FindIndex(i => i.NomenclatureId == 1), "12");
            Assert.True(save.Enabled);
            save.PerformClick();
            await run;
            // Only the nonzero line is kept: nomenclature 2 with plan 0 is dropped, and the single
            // line for nomenclature 1 carries plan 12 and fact 4.
            Assert.Equal(new[] { (1, 12m, 4m) }, draft.Result.Lines.Select(l => (l.NomenclatureId, l.PlanQty, l.FactQty)));

            var sentView = new TaskWindow();
            using var sentHost = new TestHost(s => s.AddSingleton<IProductionTaskCreationView>(sentView).AddSingleton<ILicenseService>(new LicenceDouble()));
            var sent = sentHost.Get<IPresentersFactory>().CreatePresenter<IProductionTaskEditPresenter>(Task(ProductionTaskStatus.Sent));
            run = UiThread.Start(sent.RunAsync);
            await UiThread.Window<TaskWindow>();
            grid = UiThread.Find<DataGridView>(sentView);
            // Lowers the plan for nomenclature 2 from 5 to 0, which a sent task must refuse.
            UiThread.Type(grid, 3, grid.Rows.Cast<DataGridViewRow>().ToList().FindIndex(r => ((ProductionTaskCreationItem)r.DataBoundItem).NomenclatureId == 2), "0");
            UiThread.Find<Button>(sentView).PerformClick();
            // The save is refused, so the window is closed by hand to let RunAsync finish. The
            // result stays null, and the last message names the product and its earlier plan of 5.
            sentView.Close();
            await run;
            Assert.Null(sent.Result);
            Assert.Equal("План по «Масло» нельзя уменьшить или удалить: задание уже отправлено (было 5)", sentView.Shown.Last());
        });

        [Fact]
        public void SendChecksGiveOneMessagePerField()
        {
            // Exactly one product group is marked as water, and Single throws if there are none or
            // several.
            var water = HonestSignProductGroup.All.Single(g => g.IsWater);
            // The arguments give a two-digit producer INN, a null owner INN, an empty participant
            // INN, a four-digit TN VED code and an empty VSD with veterinary control on. They also
            // give a certificate with only its type and no licences for the water group.
            var bad = PuttingIntoCirculationSendChecks.Check("77", null, "", "OWN_PRODUCTION", "0201", "", true, water,
                new List<CertificateDocumentData> { new CertificateDocumentData { CertificateType = "CONFORMITY_CERTIFICATE" } }, new List<Licence>());
            // Each field gets exactly one message. A malformed INN gets a different message from a
            // missing one, and the water licence rule applies because the group is water.
            Assert.Equal(new[] { "ИНН должен состоять из 10 или 12 цифр", "Укажите ИНН", "Укажите ИНН", "Код ТН ВЭД должен состоять из 10 цифр",
                    "Укажите ВСД: товар подлежит ветеринарному контролю", "У каждого документа соответствия должны быть вид, номер и дата",
                    "Для воды укажите лицензию на пользование недрами: номер и дату" },
                new[] { bad.ProducerInn, bad.OwnerInn, bad.ParticipantInn, bad.TnVed, bad.Vsd, bad.Certificates, bad.Water });

            // With veterinary control off, an empty TN VED is reported as missing, the VSD gets no
            // message, and ClearVsd is true even though a VSD text was given.
            var notVet = PuttingIntoCirculationSendChecks.Check("7700000000", "7700000000", "7700000000", "OWN_PRODUCTION", "", "typed", false, null, null, null);
            Assert.Equal(("Укажите код ТН ВЭД", (string)null, true), (notVet.TnVed, notVet.Vsd, notVet.ClearVsd));

            // With month precision the dates are compared by month: 1 June 2027 falls in a later
            // month than 20 May 2027, so it is reported with the VSD month written as 05.2027.
            Assert.Equal("Срок годности по документу позже срока годности по ВСД (05.2027)",
                VsdExpirationCheck.Check(new DateTime(2027, 6, 1), new DateTime(2027, 5, 20), VetDatePrecision.Month));
            // 31 May against 1 May is the same month under month precision, so nothing is
            // reported.
            Assert.Null(VsdExpirationCheck.Check(new DateTime(2027, 5, 31), new DateTime(2027, 5, 1), VetDatePrecision.Month));
            // With Unknown precision nothing is reported, even though June is past May.
            Assert.Null(VsdExpirationCheck.Check(new DateTime(2027, 6, 1), new DateTime(2027, 5, 1), VetDatePrecision.Unknown));
        }
    }
}
