/*
 * Unpacks an SPB package held in memory into a flat list of files, each tagged with the top-level
 * folder it sat in. Entries are copied one by one into byte arrays. A corrupt archive yields a
 * failed Result carrying the exception's message, while cancellation and other exceptions still
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;

namespace SimplePacking.Model.Common.Services.DataPackage
{
    public interface IDataPackageService
    {
        Task<Result<IReadOnlyList<DataPackageFile>>> ReadDataPackageAsync(byte[] data, CancellationToken ct);
    }

    /// <summary>
    /// An entry of a package: its folder inside the package ("" at the root) and its name there.
    /// </summary>
    public class DataPackageFile
    {
        public string Directory { get; set; }
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }

    public static class DataPackageWellKnownFiles
    {
        public const string TokenFileName = "token.sig";
        public const string LegacyProjectFileName = "project.xml";
    }

    /// <summary>
    /// An SPB package is a zip archive; an entry's first path segment is its folder.
    /// </summary>
    internal class DataPackageService : IDataPackageService
    {
        public async Task<Result<IReadOnlyList<DataPackageFile>>> ReadDataPackageAsync(byte[] data, CancellationToken ct)
        {
            try
            {
                var files = new List<DataPackageFile>();
                using var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read);
                foreach (var entry in archive.Entries)
                {
                    // Zip directory entries end with a slash and hold no data, so they are
                    // skipped.
                    if (entry.FullName.EndsWith("/", StringComparison.Ordinal))
                        continue;

                    // Only the first slash splits the name: "Fonts/a.ttf" gives Directory "Fonts"
                    // and FileName "a.ttf", and "x/y/z.txt" gives "x" and "y/z.txt". "token.sig",
                    // which has no slash, gives "" and the whole name, because separator + 1 is
                    // then 0.
                    var separator = entry.FullName.IndexOf('/');
                    using var stream = entry.Open();
                    using var buffer = new MemoryStream();
                    // Copies through an 81920-byte buffer; the token can stop the copy between
                    // reads.
                    await stream.CopyToAsync(buffer, 81920, ct);
                    files.Add(new DataPackageFile
                    {
                        Directory = separator < 0 ? string.Empty : entry.FullName.Substring(0, separator),
                        FileName = entry.FullName.Substring(separator + 1),
                        Data = buffer.ToArray()
                    });
                }

                return Result.Ok<IReadOnlyList<DataPackageFile>>(files);
            }
            catch (InvalidDataException e)
            {
                return Result.Fail(e.Message);
            }
        }
    }
}
