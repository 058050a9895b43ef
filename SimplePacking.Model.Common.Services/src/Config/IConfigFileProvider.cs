/*
 * Reads and writes configuration files by name as raw bytes; loading returns a FluentResults
 * Result, while saving returns no result.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentResults;

namespace SimplePacking.Model.Common.Services.Config
{
    /// <summary>
    /// Интерфейс для чтения/сохранения конфигураций.
    /// </summary>
    public interface IConfigFileProvider
    {
        Task SaveConfigAsync(string fileName, byte[] data, CancellationToken ct);
        Task<Result<byte[]>> LoadConfigAsync(string fileName, CancellationToken ct);
    }
}
