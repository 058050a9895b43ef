using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.OperatorWorkplace;
using SimplePacking.Presenter.Base;
using SimplePacking.Presenter.OperatorWorkplace;
using SimplePacking.Presenter.Editor;
using SimplePacking.View.Editor.Impl.HonestSign;
using SimplePackingDesktop;

namespace SimplePacking.Tests
{
    /// <summary>
    /// The program's own registrations, and the editor's, over a fresh application folder of this test.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public TestHost(Action<IServiceCollection> configure = null)
        {
            Directory = Path.Combine(Path.GetTempPath(), "sp-tests", Guid.NewGuid().ToString("N"));
            var services = new ServiceCollection().AddProgram().AddEditorPresenters().AddEditorViews();
            services.AddSingleton<IApplicationData>(new ApplicationData(Directory));
            configure?.Invoke(services);
            Services = services.BuildServiceProvider();
            ApplicationData = Services.GetRequiredService<IApplicationData>();
            CommonServicesRegistration.InitializeDatabasesAsync(ApplicationData, default).GetAwaiter().GetResult();
        }

        public string Directory { get; }
        public ServiceProvider Services { get; }
        public IApplicationData ApplicationData { get; }

        public T Get<T>() => Services.GetRequiredService<T>();

        public void Dispose()
        {
            Services.Dispose();
            try
            {
                System.IO.Directory.Delete(Directory, true);
            }
            catch (System.IO.IOException)
            {
            }
        }
    }
}
