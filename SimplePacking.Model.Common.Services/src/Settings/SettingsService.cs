/*
 * Stores settings objects as indented JSON in config files, one per type, and notifies monitors
 * after each save. GetSettingsAsync loads the file named after the type and deserializes it. It
 * falls back to a new instance when the file is missing or the JSON deserializes to null; other
 * load errors are passed on. PutSettingsAsync saves first, then awaits every registered
 * ISettingsMonitor<T> in turn, passing it the saved object.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SimplePacking.Model.Common.Services.Config;

namespace SimplePacking.Model.Common.Services.Settings
{
    public interface ISettingsService
    {
        Task<Result<T>> GetSettingsAsync<T>(CancellationToken ct = default) where T : new();
        Task PutSettingsAsync<T>(T settings, CancellationToken ct = default);
    }

    /// <summary>
    /// Told of every change of settings of type T.
    /// </summary>
    public interface ISettingsMonitor<T>
    {
        Task HandleSettingsChanged(T settings, CancellationToken ct);
    }

    /// <summary>
    /// Each settings type is kept as JSON in its own config file, named after the type.
    /// </summary>
    internal class SettingsService : ISettingsService
    {
        private readonly IConfigFileProvider _configFileProvider;
        private readonly IServiceProvider _serviceProvider;

        public SettingsService(IConfigFileProvider configFileProvider, IServiceProvider serviceProvider)
        {
            _configFileProvider = configFileProvider;
            _serviceProvider = serviceProvider;
        }

        public async Task<Result<T>> GetSettingsAsync<T>(CancellationToken ct = default) where T : new()
        {
            var loaded = await _configFileProvider.LoadConfigAsync(FileName<T>(), ct);
            if (loaded.IsFailed)
            {
                // No file yet: the type's defaults.
                return loaded.HasError<FileNotFoundError>() ? Result.Ok(new T()) : Result.Fail<T>(loaded.Errors);
            }

            return Result.Ok(JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(loaded.Value)) ?? new T());
        }

        public async Task PutSettingsAsync<T>(T settings, CancellationToken ct = default)
        {
            await _configFileProvider.SaveConfigAsync(FileName<T>(), Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(settings, Formatting.Indented)), ct);
            // The monitors are collected before any is awaited. A monitor that throws stops the
            // ones after it, and by then the file is already saved.
            foreach (var monitor in _serviceProvider.GetServices<ISettingsMonitor<T>>().ToList())
            {
                await monitor.HandleSettingsChanged(settings, ct);
            }
        }

        /// <summary>
        /// Only the short type name is used, so two types with the same name in different
        /// namespaces share one file.
        /// </summary>
        private static string FileName<T>() => typeof(T).Name + ".json";
    }
}
