/*
 * Loads a packaged project file from disk. The bytes are decoded into named entries, the token
 * entry is checked against this device's code, the project entry is handed to the project loader
 * through a temporary file, and font entries are unpacked into the current project's fonts folder
 * and registered with the font service. Each step logs and returns a failed Result with its errors
 * instead of throwing, and exceptions in the loading and unpacking phase are caught and wrapped in
 * one error. On success the result carries the loaded project with the token's expiry.
 */
using System.Linq;
using DevExpress.Utils.Extensions;
using FluentResults;
using Microsoft.Extensions.Logging;
using SimplePacking.Model.Common;
using SimplePacking.Model.Common.Services.ApplicationData;
using SimplePacking.Model.Common.Services.DataPackage;
using SimplePacking.Model.Common.Services.Font;
using SimplePacking.Model.Common.Services.Signing;
using SimplePacking.Model.OperatorWorkplace.Model;
using System;
using System.Threading;
using System.Threading.Tasks;
using SimplePacking.Model.OperatorWorkplace.Services.Signing;

namespace SimplePacking.Model.OperatorWorkplace.Services.ForProject
{
    internal class SpbProjectLoaderService : ISpbProjectLoaderService
    {
        private readonly IDataPackageService _dataPackageService;
        private readonly IFontService _fontService;
        private readonly ISigningTokenValidatorService _signingTokenValidatorService;
        private readonly IDeviceCodeProvider _deviceCodeProvider;
        private readonly IApplicationData _applicationData;
        private readonly ILogger<SpbProjectLoaderService> _logger;

        public SpbProjectLoaderService(
            IDataPackageService dataPackageService,
            IFontService fontService,
            ISigningTokenValidatorService signingTokenValidatorService,
            IDeviceCodeProvider deviceCodeProvider,
            IApplicationData applicationData,
            ILogger<SpbProjectLoaderService> logger)
        {
            _dataPackageService = dataPackageService;
            _fontService = fontService;
            _signingTokenValidatorService = signingTokenValidatorService;
            _deviceCodeProvider = deviceCodeProvider;
            _applicationData = applicationData;
            _logger = logger;
        }

        /// <summary>
        /// The checks run in a fixed order: file existence, decoding, token presence, token
        /// validity, then project entry presence. A package with a bad token is therefore rejected
        /// before anything is written to disk, and only the last block touches the temp directory
        /// and the fonts folder.
        /// </summary>
        public async Task<Result<SpbProject>> LoadSpbProjectAsync(string fileName, CancellationToken ct)
        {
            if (!System.IO.File.Exists(fileName))
            {
                return Result.Fail(SpbFileProjectNotFoundError.Instance);
            }

            // Reading and decoding sit outside the try below, so exceptions from them are not
            // turned into a Result here and reach the caller.
            var fileContents = System.IO.File.ReadAllBytes(fileName);

            var dataPackageFilesResult =
                await _dataPackageService.ReadDataPackageAsync(fileContents, ct);

            if (dataPackageFilesResult.IsFailed)
            {
                _logger.LogError("Failed to decode SPB package '{FileName}': {Errors}",
                    fileName, string.Join("; ", dataPackageFilesResult.Errors.Select(e => e.Message)));

                return Result.Fail(dataPackageFilesResult.Errors);
            }

            var dataPackageFiles = dataPackageFilesResult.Value;

            // Entries are matched by exact, case-sensitive file name; if several share the name,
            // the first one is used.
            var tokenFile = dataPackageFiles
                .FirstOrDefault(dataPackageFile => dataPackageFile.FileName == DataPackageWellKnownFiles.TokenFileName);

            if (tokenFile == null)
            {
                _logger.LogError("SPB package '{FileName}' is missing required file '{MissedFile}'",
                    fileName, DataPackageWellKnownFiles.TokenFileName);

                return Result.Fail(new RequiredFileMissedError(DataPackageWellKnownFiles.TokenFileName));
            }

            var deviceCode = await _deviceCodeProvider.GetDevideCodeAsync(ct);

            // validTo is read only after validation succeeds, when it becomes the project's
            // expiry.
            var signingResult =
                _signingTokenValidatorService.ValidateTokenToUseOnDevice(
                    tokenFile.Data, deviceCode, out DateTime? validTo);

            if (signingResult.IsFailed)
            {
                _logger.LogError("Token validation failed for SPB package '{FileName}': {Errors}",
                    fileName, string.Join("; ", signingResult.Errors.Select(e => e.GetType().Name)));
                return Result.Fail(signingResult.Errors);
            }

            var legacyProjectFile = dataPackageFiles
                .FirstOrDefault(dataPackageFile => dataPackageFile.FileName == DataPackageWellKnownFiles.LegacyProjectFileName);

            if (legacyProjectFile == null)
            {
                _logger.LogError("SPB package '{FileName}' is missing required file '{MissedFile}'",
                    fileName, DataPackageWellKnownFiles.LegacyProjectFileName);

                return Result.Fail(new RequiredFileMissedError(DataPackageWellKnownFiles.LegacyProjectFileName));
            }

            try
            {
                // The project loader reads from a path, so the bytes go through a temp file. It is
                // deleted whether or not Load succeeds.
                var projectTempFile = System.IO.Path.GetTempFileName();

                System.IO.File.WriteAllBytes(projectTempFile, legacyProjectFile.Data);

                var project = new global::Common.Project();

                try
                {
                    project.Load(projectTempFile);
                }
                finally
                {
                    System.IO.File.Delete(projectTempFile);
                }

                // The fonts folder is wiped and recreated so fonts unpacked from a previously
                // loaded package do not remain alongside the new ones.
                var fontsFolder = System.IO.Path.Combine(_applicationData.ApplicationDirectory, 
                    Constants.SPDCurrentProjectDir, Constants.FontsDir);

                if (System.IO.Directory.Exists(fontsFolder))
                {
                    System.IO.Directory.Delete(fontsFolder, true);
                }
                System.IO.Directory.CreateDirectory(fontsFolder);

                // The root is normalised to end in exactly one separator so the prefix test below
                // cannot match a sibling folder whose name merely begins the same way. For
                // example, root ...\X\ does not prefix ...\X2\a.ttf.
                var fontsRoot = System.IO.Path.GetFullPath(fontsFolder)
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                    + System.IO.Path.DirectorySeparatorChar;

                dataPackageFiles
                    .Where(x => x.Directory == Constants.FontsDir)
                    .ForEach(x => {
                        // An entry name such as ..\a.ttf resolves to a path above the fonts
                        // folder, fails the prefix test and is skipped with a warning. The
                        // comparison ignores case.
                        var fontFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(fontsFolder, x.FileName));
                        if (!fontFile.StartsWith(fontsRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            _logger.LogWarning("SPB package '{FileName}' contains font entry '{FontFile}' outside of the fonts folder; skipped",
                                fileName, x.FileName);
                            return;
                        }
                        System.IO.File.WriteAllBytes(fontFile, x.Data);
                        // A font is registered only after its file has been written at its final
                        // path.
                        _fontService.AddEmbeddedFont(fontFile);
                    });

                return Result.Ok(new SpbProject(project, validTo.Value));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to load legacy project from SPB package '{FileName}'",
                    fileName);
                return Result.Fail(new LegacyProjectLoadingError(e));
            }
        }
    }
}
