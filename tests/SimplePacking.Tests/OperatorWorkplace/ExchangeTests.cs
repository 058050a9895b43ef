/*
 * Tests the exchange feature. ViewDouble plays both the exchange window and its settings dialog,
 * and Picker plays a directory picker. OfficeDirectory lays out an exchange directory whose
 * subfolder, named by the device code, holds marking codes and a production task as JSON. The
 * tests drive the presenter through view events and call ExchangeRunner directly with view or
 * silent interactions. They check messages, stored settings, imported codes and tasks, and the
 * statistics file written back. They also check how a run is refused: by a busy guard, a relative
 * or missing directory, or open aggregation levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SimplePacking.Model.Common.Services.Aggregation;
using SimplePacking.Model.Common.Services.Aggregation.Models;
using SimplePacking.Model.Common.Services.Exchange;
using SimplePacking.Model.Common.Services.HonestSign.DataContexts;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.ProductionTasks;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.Common.Services.Signing;
using SimplePacking.Model.OperatorWorkplace.Services.ForProject;
using SimplePacking.Model.OperatorWorkplace.Services.Signing;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.OperatorWorkplace.Exchange;
using SimplePacking.View.Base;
using SimplePacking.View.Base.ErrorHandling;
using SimplePacking.View.OperatorWorkplace.Exchange;
using SimplePacking.View.OperatorWorkplace.Settings;
using Xunit;

namespace SimplePacking.Tests.OperatorWorkplace
{
    public class ExchangeTests
    {
        /// <summary>
        /// Stands in for the exchange window and the settings dialog; Done completes when the presenter shows a run's outcome.
        /// </summary>
        private sealed class ViewDouble : IExchangeView, IExchangeSettingsView, IAwait
        {
            /// <summary>
            /// Raised by OpenSettings, SyncAsync and Save to act as the user's clicks for the
            /// presenter.
            /// </summary>
            public event EventHandler Settings;
            public event EventHandler Sync;
            public event EventHandler Apply;
            public bool IsFlashDriveExchange { get; set; }
            public string ExchangeDirectory { get; set; }
            /// <summary>
            /// The answer given to every confirmation. Each question is also recorded in Shown.
            /// </summary>
            public bool Confirm { get; set; }
            public List<string> Shown { get; } = new List<string>();
            public List<DateTime?> LastExchange { get; } = new List<DateTime?>();
            public List<(int, int)> Asked { get; } = new List<(int, int)>();
            /// <summary>
            /// Replaced at the start of each SyncAsync, so Done tracks only the current run.
            /// </summary>
            public TaskCompletionSource<bool> Done { get; private set; } = new TaskCompletionSource<bool>();
            public CancellationToken CancellationToken => default;

            /// <summary>
            /// Starts a fresh wait, raises Sync, then waits for an outcome or ten seconds,
            /// whichever comes first. A run that shows nothing ends after the timeout instead of
            /// hanging the test.
            /// </summary>
            public async Task SyncAsync()
            {
                Done = new TaskCompletionSource<bool>();
                Sync?.Invoke(this, EventArgs.Empty);
                await Task.WhenAny(Done.Task, Task.Delay(10000));
            }

            public void Save() => Apply?.Invoke(this, EventArgs.Empty);
            public void OpenSettings() => Settings?.Invoke(this, EventArgs.Empty);
            public Task ShowAsync() => Task.CompletedTask;
            public void Close() { }
            public IAwait Await() => this;
            public IDisposable DisableView() => this;
            public void Dispose() { }
            /// <summary>
            /// Showing the last exchange time ends the current run. TrySetResult ignores any later
            /// outcome for the same run.
            /// </summary>
            public void ShowLastExchange(DateTime? lastExchangeUtc) { LastExchange.Add(lastExchangeUtc); Done.TrySetResult(true); }
            /// <summary>
            /// Only warnings complete Done here; other message types are just recorded.
            /// </summary>
            public void ShowMessage(MessageInfo messageInfo) { Shown.Add(messageInfo.Message); if (messageInfo.MessageType == MessageType.Warning) Done.TrySetResult(true); }
            public void ShowError(ErrorInfo errorInfo) { Shown.Add(errorInfo.Message); Done.TrySetResult(true); }
            public bool AskConfirmation(string message, string title) { Shown.Add(message); return Confirm; }
        }

        private sealed class Picker : IFilePickerPresenterFactory, IDirectoryPickerPresenter
        {
            /// <summary>
            /// A null Directory stands for a cancelled picker.
            /// CreateDirectoryBrowserPickerPresenter returns this instance, so the test decides the
            /// choice.
            /// </summary>
            public string? Directory { get; set; }
            public bool IsCancelled => Directory == null;
            public IDirectoryPickerPresenter CreateDirectoryBrowserPickerPresenter(string? initialDirectory, bool showNewFolderButton) => this;
            public ISaveFilePickerPresenter CreateSaveFilePickerPresenter(string filter, string defaultFileName) => null;
            public Task RunAsync() => Task.CompletedTask;
        }

        /// <summary>
        /// The double is registered for both view interfaces, so the settings dialog and the
        /// exchange window share one object. The picker and validator replace the defaults only
        /// when given.
        /// </summary>
        private static TestHost Host(ViewDouble view, Picker picker = null, ISigningTokenValidatorService validator = null) => new TestHost(s =>
        {
            s.AddSingleton<IExchangeView>(view);
            s.AddSingleton<IExchangeSettingsView>(view);
            if (picker != null) s.AddSingleton<IFilePickerPresenterFactory>(picker);
            if (validator != null) s.AddSingleton(validator);
        });

        private static async Task<string> OfficeDirectory(TestHost host)
        {
            var directory = Path.Combine(host.Directory, "exchange");
            // The device subfolder is named by the device code provider, so the exchange finds
            // files meant for this device.
            var deviceDirectory = Directory.CreateDirectory(Path.Combine(directory, await host.Get<IDeviceCodeProvider>().GetDevideCodeAsync(default))).FullName;
            // Two codes for the same GTIN, and only the first is tied to bulk issue order 3. The
            // import must keep that difference.
            File.WriteAllText(Path.Combine(deviceDirectory, "MarkingCodes.json"), JsonConvert.SerializeObject(new[]
            {
                new ExchangeMarkingCode { Code = "0104600000000001215aaa", Gtin = "04600000000001", BulkIssueOrderId = 3 },
                new ExchangeMarkingCode { Code = "0104600000000001215bbb", Gtin = "04600000000001" },
            }));
            File.WriteAllText(Path.Combine(deviceDirectory, "ProductionTasks.json"), JsonConvert.SerializeObject(new[]
            {
                new ProductionTask { TaskId = "T1", DisplayName = "Смена 1", Lines = { new ProductionTaskLine { Gtin = "04600000000001", PlanQty = 10 } } },
            }));
            // Returns the root exchange directory, not the device subfolder.
            return directory;
        }

        [Fact]
        public async Task ExchangesThroughTheDirectorySetInTheSettingsDialog()
        {
            var view = new ViewDouble();
            using var host = Host(view);
            var directory = await OfficeDirectory(host);
            // One code added in Single mode leaves one open pallet and one open box, so the first
            // sync asks for confirmation.
            await host.Get<IAggregationService>().AddIfFoundAsync(AggregationPackingMode.Single, "0104600000000001215zzz", default);

            var presenter = host.Get<IPresentersFactory>().CreatePresenter<IExchangePresenter>();
            await presenter.RunAsync();
            // The settings dialog is the same double, so setting its properties and raising Apply
            // saves them. The stored path must have the trailing space trimmed.
            view.OpenSettings();
            view.IsFlashDriveExchange = false;
            view.ExchangeDirectory = directory + " ";
            view.Save();
            Assert.Equal(directory, (await host.Get<ISettingsService>().GetSettingsAsync<ExchangeSettings>()).Value.ExchangeDirectory);

            // With confirmation given, the first sync goes on despite the open levels and imports
            // 2 codes, and the presenter flags that aggregation was cleaned up.
            view.Confirm = true;
            await view.SyncAsync();
            Assert.True(presenter.AggregationWasCleanedUp);
            // The second sync imports 0 new codes and clears that flag.
            await view.SyncAsync();

            // The first recorded time is null because no exchange had run yet. The last one must
            // equal the stored LastExchangeUtc.
            Assert.Equal(new DateTime?[] { null }, view.LastExchange.Take(1));
            Assert.NotNull(view.LastExchange.Last());
            Assert.Equal(view.LastExchange.Last(), (await host.Get<ISettingsService>().GetSettingsAsync<AutoExchangeSettings>()).Value.LastExchangeUtc);
            Assert.Equal(new[] { "Есть незакрытые паллеты (1) и ящики (1). Продолжить обмен?", "Обмен выполнен. Получено кодов маркировки: 2", "Обмен выполнен. Получено кодов маркировки: 0" }, view.Shown);
            using (var context = new HonestSignDataContext(host.ApplicationData))
            {
                // Ordered by CodeId, the imported codes keep their order ids: 3 for the first and
                // null for the second.
                Assert.Equal(new int?[] { 3, null }, context.Codes.AsQueryable().OrderBy(c => c.CodeId).Select(c => c.BulkIssueOrderId).ToArray());
                Assert.Equal("Смена 1", context.ProductionTasks.Include(t => t.Lines).Single().DisplayName);
            }
            // After both syncs exactly one statistics database matches, anywhere under the
            // exchange directory.
            Assert.Single(Directory.GetFiles(directory, "Statistics_*.db", SearchOption.AllDirectories));
            Assert.Empty((await host.Get<IAggregationService>().GetTreeDtoAsync(AggregationPackingMode.Single, default)).Pallets);
            Assert.False(presenter.AggregationWasCleanedUp);
        }

        [Fact]
        public async Task ExchangesThroughThePickedFlashDriveAndACancelledPickerEndsTheRun()
        {
            var view = new ViewDouble();
            var picker = new Picker();
            using var host = Host(view, picker);
            picker.Directory = await OfficeDirectory(host);
            // ExchangeRunner is resolved directly, so runs are made without the presenter.
            var runner = host.Get<ExchangeRunner>();

            // With the exchange settings left at their defaults, the run takes the picker's
            // directory, completes and imports both codes.
            var result = await runner.RunAsync(new ViewExchangeInteraction(view, picker), default);
            Assert.Equal(ExchangeRunStatus.Completed, result.Status);
            using (var context = new HonestSignDataContext(host.ApplicationData))
                Assert.Equal(2, context.Codes.Count());

            // A null directory makes the picker report cancellation, so the run ends as Cancelled
            // and the interaction records it.
            picker.Directory = null;
            var interaction = new ViewExchangeInteraction(view, picker);
            Assert.Equal(ExchangeRunStatus.Cancelled, (await runner.RunAsync(interaction, default)).Status);
            Assert.True(interaction.IsCancelled);
        }

        [Fact]
        public async Task ABusyGuardUnclosedLevelsAndBadDirectoriesStopTheRun()
        {
            var view = new ViewDouble();
            using var host = Host(view, validator: new SpbProjectTests.AcceptingValidator());
            var presenter = host.Get<IPresentersFactory>().CreatePresenter<IExchangePresenter>();
            var settings = host.Get<ISettingsService>();
            var runner = host.Get<ExchangeRunner>();

            // While the guard is held, a sync stops with a busy message. End releases the guard
            // for the rest of the test.
            host.Get<IExchangeGuard>().TryBegin();
            await view.SyncAsync();
            Assert.Equal("Обмен уже выполняется", view.Shown.Single());
            host.Get<IExchangeGuard>().End();

            // A relative path fails the run, and the message is shown through the view.
            await settings.PutSettingsAsync(new ExchangeSettings { Mode = ExchangeMode.FileSystem, ExchangeDirectory = "relative/dir" });
            Assert.Equal(ExchangeRunStatus.Failed, (await runner.RunAsync(new ViewExchangeInteraction(view, null), default)).Status);
            var absent = Path.Combine(host.Directory, "absent");
            await settings.PutSettingsAsync(new ExchangeSettings { Mode = ExchangeMode.FileSystem, ExchangeDirectory = absent });
            // A silent interaction shows nothing. Its error reaches only the ErrorReported
            // handler, so the view's last message is still the relative-path one.
            var silent = new SilentExchangeInteraction(default);
            var reported = new List<string>();
            silent.ErrorReported += e => reported.Add(e.Message);
            Assert.Equal(ExchangeRunStatus.Failed, (await runner.RunAsync(silent, default)).Status);
            Assert.Equal("Путь к каталогу обмена должен быть абсолютным", view.Shown.Last());
            Assert.Equal(new[] { "Каталог обмена недоступен: " + absent }, reported);

            // The project disables pallets, so only the open box is counted.
            await settings.PutSettingsAsync(new SpbProjectSettings { SpbFileName = SpbProjectTests.WriteSpb(host.Directory,
                SpbProjectTests.Entry("token.sig", "t"), SpbProjectTests.Entry("project.xml", SpbProjectTests.ProjectXml(containerEnabled: false))) });
            // One added code leaves an open box. Both kinds of interaction skip the run for
            // unclosed aggregation, and the view one does so after asking and getting the default
            // false answer.
            await host.Get<IAggregationService>().AddIfFoundAsync(AggregationPackingMode.Single, "code", default);
            Assert.Equal(ExchangeSkipReason.UnclosedAggregation, (await runner.RunAsync(silent, default)).SkipReason);
            Assert.Equal(ExchangeSkipReason.UnclosedAggregation, (await runner.RunAsync(new ViewExchangeInteraction(view, null), default)).SkipReason);
            Assert.Equal("Есть незакрытые паллеты (0) и ящики (1). Продолжить обмен?", view.Shown.Last());

            // Confirming gets past the open box, but the run still fails because the configured
            // directory does not exist.
            view.Confirm = true;
            Assert.Equal(ExchangeRunStatus.Failed, (await runner.RunAsync(new ViewExchangeInteraction(view, null), default)).Status);
        }
    }
}
