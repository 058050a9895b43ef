/*
 * Saves and loads whole configuration files as byte arrays in the directory taken from the
 * application data at construction. A single semaphore per instance lets only one save or load run
 * at a time. Save creates the directory if needed and replaces the file. Load returns the shared
 * FileNotFoundError as a failed result when the file is absent.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using FluentResults;

using SimplePacking.Model.Common.Services.ApplicationData;

namespace SimplePacking.Model.Common.Services.Config
{
    /// <summary>
    /// Класс, реализующий интерфейс для чтения/сохранения конфигураций.
    /// Использует приведенный в конструкторе ApplicationData.ConfigDirectory.
    /// </summary>
    internal class ConfigFileProvider : IConfigFileProvider
    {
        private readonly string _configDirectory;
        /// <summary>
        /// The initial count of 1 lets only one operation hold it at a time. If WaitAsync is
        /// cancelled, it throws before the try block, so no release takes place.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public ConfigFileProvider(IApplicationData applicationData)
        {
            _configDirectory = applicationData.ConfigDirectory;
        }

        /// <inheritdoc />
        public async Task SaveConfigAsync(string fileName, byte[] data, CancellationToken ct)
        {
            await _semaphore.WaitAsync(ct);
            try
            {
                if (!Directory.Exists(_configDirectory))
                {
                    Directory.CreateDirectory(_configDirectory);
                }

                string fullPath = Path.Combine(_configDirectory, fileName);
                // FileMode.Create truncates an existing file, so the new data fully replaces the
                // old content.
                using var fileStream = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
                await fileStream.WriteAsync(data, 0, data.Length, ct);
            }
            finally
            {
                // Releasing in finally frees the semaphore even when a write fails or is
                // cancelled.
                _semaphore.Release();
            }
        }

        /// <inheritdoc />
        public async Task<Result<byte[]>> LoadConfigAsync(string fileName, CancellationToken ct)
        {
            await _semaphore.WaitAsync(ct);
            try
            {
                string fullPath = Path.Combine(_configDirectory, fileName);
                if (!File.Exists(fullPath))
                {
                    return Result.Fail(FileNotFoundError.Instance);
                }

                using var fileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
                // The buffer is sized to the file length as it was when the file was opened.
                var bytes = new byte[fileStream.Length];

                var offset = 0;
                // ReadAsync may return fewer bytes than requested, so the loop reads until the
                // buffer is filled. A 10-byte file could be read as 6 and then 4 bytes.
                while (offset < fileStream.Length)
                {
                    offset += await fileStream.ReadAsync(bytes, offset, bytes.Length - offset, ct);
                }

                return bytes;
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
