/*
 * Checks that the settings service returns a default-constructed settings object before anything
 * is saved. After a save, it must return the saved values and write them to a JSON file named
 * after the settings type in the config directory. The save must also pass the new values once to
 * the monitor registered in the container for that type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using SimplePacking.Model.Common.Services.Settings;
using Xunit;

namespace SimplePacking.Tests.Common
{
    public class SettingsServiceTests
    {
        public class SampleSettings
        {
            public string Directory { get; set; } = "default";
            public int Count { get; set; }
        }

        /// <summary>
        /// Records the Directory of each settings object it receives, so the test can check how
        /// many notifications arrived and what they carried.
        /// </summary>
        private sealed class Monitor : ISettingsMonitor<SampleSettings>
        {
            public List<string> Seen { get; } = new List<string>();

            public Task HandleSettingsChanged(SampleSettings settings, CancellationToken ct)
            {
                Seen.Add(settings.Directory);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task GivesDefaultsUntilSavedThenTheSavedValuesAndTellsMonitors()
        {
            var monitor = new Monitor();
            using var host = new TestHost(s => s.AddSingleton<ISettingsMonitor<SampleSettings>>(monitor));
            var service = host.Get<ISettingsService>();

            // Nothing has been saved yet, so the property initialiser's "default" shows through.
            Assert.Equal("default", (await service.GetSettingsAsync<SampleSettings>()).Value.Directory);

            await service.PutSettingsAsync(new SampleSettings { Directory = "/exchange", Count = 3 });
            var loaded = (await service.GetSettingsAsync<SampleSettings>()).Value;
            Assert.Equal(("/exchange", 3), (loaded.Directory, loaded.Count));
            // The list has exactly one entry, so neither get call notified the monitor; only the
            // put did.
            Assert.Equal(new[] { "/exchange" }, monitor.Seen);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(host.ApplicationData.ConfigDirectory, "SampleSettings.json")));
        }
    }
}
