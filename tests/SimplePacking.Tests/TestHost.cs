/*
 * TestHost builds a service container from the program's registrations plus the editor's
 * presenters and views, points IApplicationData at a fresh temporary folder, applies the test's
 * overrides and creates the databases before any test uses it. Disposing the host releases the
 * container and deletes the folder. UiThread runs UI steps on one STA thread that has a Windows
 * Forms context and message loop. That thread is started once and shared by every test. Its
 * helpers wait for windows, search control trees and type into grid cells.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Presenter.Editor;
using SimplePacking.View.Editor.Impl.HonestSign;
using SimplePackingDesktop;
using Xunit;

namespace SimplePacking.Tests
{
    /// <summary>
    /// The program's own registrations, and the editor's, over a fresh application folder of this test.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public TestHost(Action<IServiceCollection> configure = null)
        {
            // A GUID subfolder keeps hosts, including several in one test, from sharing files.
            Directory = Path.Combine(Path.GetTempPath(), "sp-tests", Guid.NewGuid().ToString("N"));
            var services = new ServiceCollection().AddProgram().AddEditorPresenters().AddEditorViews();
            services.AddSingleton<IApplicationData>(new ApplicationData(Directory));
            // Overrides run after the defaults, and GetRequiredService resolves the last
            // registration of a service, so a test's AddSingleton replaces the program's.
            configure?.Invoke(services);
            Services = services.BuildServiceProvider();
            ApplicationData = Services.GetRequiredService<IApplicationData>();
            // Blocks on the task because a constructor cannot await.
            CommonServicesRegistration.InitializeDatabasesAsync(ApplicationData, default).GetAwaiter().GetResult();
        }

        public string Directory { get; }
        public ServiceProvider Services { get; }
        public IApplicationData ApplicationData { get; }

        public T Get<T>() => Services.GetRequiredService<T>();

        public void Dispose()
        {
            Services.Dispose();
            // An IOException, for example from a file still open, is ignored so cleanup never
            // fails a test; the folder may then remain.
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (System.IO.IOException)
            {
            }
        }
    }

    /// <summary>
    /// Runs a test's steps on one thread with a Windows Forms context and message loop, as the program
    /// runs its windows; a window that never closes fails the test instead of hanging it.
    /// </summary>
    internal static class UiThread
    {
        /// <summary>
        /// The first access starts the thread and blocks until its context exists; later calls
        /// reuse that thread.
        /// </summary>
        private static readonly Lazy<SynchronizationContext> Context = new Lazy<SynchronizationContext>(() =>
        {
            var started = new TaskCompletionSource<SynchronizationContext>();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                started.SetResult(SynchronizationContext.Current);
                // Application.Run with no form keeps the message loop going for the thread's whole
                // life; IsBackground stops it from keeping the test process alive.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return started.Task.Result;
        });

        public static void Run(Func<Task> steps)
        {
            var done = new TaskCompletionSource<bool>();
            // The steps start on the UI thread with its context current, so code after each await
            // inside them returns to that thread.
            Context.Value.Post(async _ =>
            {
                try
                {
                    await steps();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            // Waits at most 60 seconds; on time-out the test fails with this message, otherwise
            // the next line rethrows any exception from the steps.
            Assert.True(Task.WaitAny(new Task[] { done.Task }, TimeSpan.FromSeconds(60)) == 0, "A window did not close");
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Starts a presenter from the message loop, so that its modal window leaves the steps running.
        /// </summary>
        public static Task Start(Func<Task> run)
        {
            var started = new TaskCompletionSource<Task>();
            // Uses the current context, so it must be called from steps inside Run. Posting defers
            // run to a later message, so a modal window it opens does not block the caller's next
            // steps.
            SynchronizationContext.Current.Post(_ => started.SetResult(run()), null);
            return started.Task.Unwrap();
        }

        public static async Task Until(Func<bool> condition)
        {
            // Polls up to 100 times at 50 ms, about five seconds, then returns quietly even if the
            // condition never held.
            for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        }

        public static async Task<T> Window<T>() where T : Form
        {
            await Until(() => Application.OpenForms.OfType<T>().Any(f => f.Visible));
            // First throws if no visible form of that type appeared while Until waited.
            return Application.OpenForms.OfType<T>().First(f => f.Visible);
        }

        /// <summary>
        /// Searches depth first: the control itself if it matches, otherwise the first match among
        /// its children in order, or null when there is none.
        /// </summary>
        public static T Find<T>(Control control, Func<T, bool> match = null) where T : Control
            => control is T found && (match == null || match(found)) ? found : control.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);

        /// <summary>
        /// Types a value into a cell and commits it, as Enter does.
        /// </summary>
        public static void Type(DataGridView grid, int column, int row, string text)
        {
            grid.CurrentCell = grid[column, row];
            // BeginEdit(true) selects the existing text, so the new text replaces it, and EndEdit
            // commits the value to the cell.
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.EndEdit();
        }
    }
}
