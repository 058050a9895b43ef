/*
 * Opens an exchange directory and, inside it, reads the per-device JSON lists and names the
 * statistics file a device leaves. ExchangeChannels serves both ways of choosing the directory.
 * Each way checks the path and that the directory exists. It then returns a
 * DirectoryExchangeService bound to that directory, or a failed Result carrying
 * ExchangeDirectoryPathError or ExchangeDirectoryUnavailableError. Every read and the statistics
 * path work under the device's subfolder, named by the device code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Newtonsoft.Json;
using SimplePacking.Model.Common.Services.HonestSign.Models;
using SimplePacking.Model.Common.Services.ProductionTasks;

namespace SimplePacking.Model.Common.Services.Exchange
{
    /// <summary>
    /// One exchange directory. Each device has a folder there, named by its code, holding
    /// MarkingCodes.json and ProductionTasks.json from the office and the statistics files the
    /// device leaves.
    /// </summary>
    public interface IExchangeService
    {
        string GetStatisticsFile(string deviceCode);
        Task<Result<IReadOnlyList<ExchangeMarkingCode>>> GetMarkingCodesAsync(string deviceCode, CancellationToken cancellationToken);
        Task<Result<IReadOnlyList<ProductionTask>>> GetProductionTasksAsync(string deviceCode, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Exchange through a directory on a flash drive the operator picks.
    /// </summary>
    public interface IFlashDriveExchangeService
    {
        Result<IExchangeService> GetExchangeService(string directory);
    }

    /// <summary>
    /// Exchange through the directory set in the settings; it must be absolute and reachable.
    /// </summary>
    public interface IFileSystemExchangeService
    {
        Result<IExchangeService> GetExchangeService(string directory);
    }

    public enum ExchangeMode
    {
        FlashDrive,
        FileSystem
    }

    public class ExchangeSettings
    {
        /// <summary>
        /// Unless it is set, the mode is the flash drive channel.
        /// </summary>
        public ExchangeMode Mode { get; set; } = ExchangeMode.FlashDrive;
        public string ExchangeDirectory { get; set; }
    }

    public class AutoExchangeSettings
    {
        public DateTime? LastExchangeUtc { get; set; }
    }

    public class ExchangeDirectoryUnavailableError : Error
    {
        /// <summary>
        /// The directory serves as the error message and also stays readable through Directory.
        /// </summary>
        public ExchangeDirectoryUnavailableError(string directory)
            : base(directory)
        {
            Directory = directory;
        }

        public string Directory { get; }
    }

    public class ExchangeDirectoryPathError : Error
    {
    }

    internal class ExchangeChannels : IFlashDriveExchangeService, IFileSystemExchangeService
    {
        /// <summary>
        /// The picked directory is only checked for existence; the rooted-path check of the
        /// settings channel does not apply here.
        /// </summary>
        Result<IExchangeService> IFlashDriveExchangeService.GetExchangeService(string directory) => Open(directory);

        /// <summary>
        /// Blank or relative paths fail with ExchangeDirectoryPathError before the disk is touched.
        /// For example, "Exchange" is relative and fails here, while a rooted path goes on to the
        /// existence check in Open.
        /// </summary>
        Result<IExchangeService> IFileSystemExchangeService.GetExchangeService(string directory)
            => string.IsNullOrWhiteSpace(directory) || !Path.IsPathRooted(directory)
                ? Result.Fail(new ExchangeDirectoryPathError())
                : Open(directory);

        /// <summary>
        /// Directory.Exists gives false for null, empty and unreachable paths, so each of them ends
        /// in ExchangeDirectoryUnavailableError.
        /// </summary>
        private static Result<IExchangeService> Open(string directory)
            => Directory.Exists(directory)
                ? Result.Ok<IExchangeService>(new DirectoryExchangeService(directory))
                : Result.Fail(new ExchangeDirectoryUnavailableError(directory));
    }

    internal class DirectoryExchangeService : IExchangeService
    {
        private readonly string _directory;

        public DirectoryExchangeService(string directory)
        {
            _directory = directory;
        }

        /// <summary>
        /// CreateDirectory makes the device folder when it is missing and does nothing when it
        /// exists. The name carries the current UTC time to the second, as
        /// Statistics_yyyyMMddHHmmss.db. Only the path is built; the file itself is not created
        /// here.
        /// </summary>
        public string GetStatisticsFile(string deviceCode)
            => Path.Combine(Directory.CreateDirectory(Path.Combine(_directory, deviceCode)).FullName, $"Statistics_{DateTime.UtcNow:yyyyMMddHHmmss}.db");

        public Task<Result<IReadOnlyList<ExchangeMarkingCode>>> GetMarkingCodesAsync(string deviceCode, CancellationToken cancellationToken)
            => ReadAsync<ExchangeMarkingCode>(deviceCode, "MarkingCodes.json", cancellationToken);

        public Task<Result<IReadOnlyList<ProductionTask>>> GetProductionTasksAsync(string deviceCode, CancellationToken cancellationToken)
            => ReadAsync<ProductionTask>(deviceCode, "ProductionTasks.json", cancellationToken);

        /// <summary>
        /// A file the office has not left yet means nothing to take.
        /// </summary>
        private async Task<Result<IReadOnlyList<T>>> ReadAsync<T>(string deviceCode, string fileName, CancellationToken cancellationToken)
        {
            var file = Path.Combine(_directory, deviceCode, fileName);
            if (!File.Exists(file))
                return Result.Ok<IReadOnlyList<T>>(new List<T>());

            try
            {
                using var reader = new StreamReader(file);
                var text = await reader.ReadToEndAsync();
                // The token is checked only once the whole file has been read; a cancelled token
                // then throws OperationCanceledException, which the filter below does not catch.
                cancellationToken.ThrowIfCancellationRequested();
                // A file holding just JSON null deserializes to null and becomes an empty list.
                return Result.Ok<IReadOnlyList<T>>(JsonConvert.DeserializeObject<List<T>>(text) ?? new List<T>());
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                // I/O and JSON errors become a failed Result whose message starts with the file
                // name; exceptions of other types propagate to the caller.
                return Result.Fail(new ExceptionalError($"{fileName}: {e.Message}", e));
            }
        }
    }
}
