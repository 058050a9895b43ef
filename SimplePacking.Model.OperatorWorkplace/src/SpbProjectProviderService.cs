/*
 * Keeps one loaded project in memory, loading it on first request from the file named in settings
 * and publishing it as the current project. A semaphore serialises loads and settings-driven
 * resets, so a reset cannot interleave with a load in progress. After a reset, the next request
 * loads again.
 */
using FluentResults;
using SimplePacking.Model.Common.Services.ForProject;
using SimplePacking.Model.Common.Services.Settings;
using SimplePacking.Model.OperatorWorkplace.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SimplePacking.Model.OperatorWorkplace.Services.ForProject
{
    internal class SpbProjectProviderService : ISpbProjectProviderService, ISettingsMonitor<SpbProjectSettings>
    {
        private readonly ISettingsService _settingsService;
        private readonly ISpbProjectLoaderService _projectLoaderService;
        private readonly SemaphoreSlim _loadLock = new SemaphoreSlim(1, 1);
        private SpbProject _spbProject;
        private ICurrentProjectService _currentProjectService;

        public SpbProjectProviderService(
            ISettingsService settingsService,
            ISpbProjectLoaderService projectLoaderService,
            ICurrentProjectService currentProjectService)
        {
            _settingsService = settingsService;
            _projectLoaderService = projectLoaderService;
            _currentProjectService = currentProjectService;
        }

        /// <summary>
        /// The unlocked check is a fast path for the cached project. The second check under the
        /// lock covers a caller that waited while another finished loading, so the file is loaded
        /// once. Failures are not cached, so a later call retries.
        /// </summary>
        public async Task<Result<SpbProject>> GetSpbProjectAsync(CancellationToken ct)
        {
            if (_spbProject != null)
            {
                return Result.Ok(_spbProject);
            }

            // If ct is cancelled while waiting, WaitAsync throws before the try, so Release is not
            // called for a lock that was never taken.
            await _loadLock.WaitAsync(ct);
            try
            {
                if (_spbProject != null)
                {
                    return Result.Ok(_spbProject);
                }

                var settingsResult = await _settingsService.GetSettingsAsync<SpbProjectSettings>(ct);
                if (settingsResult.IsFailed)
                {
                    return Result.Fail(settingsResult.Errors);
                }

                string spbFileName = settingsResult.Value.SpbFileName;

                var projectResult = await _projectLoaderService.LoadSpbProjectAsync(spbFileName, ct);
                if (projectResult.IsFailed)
                {
                    return Result.Fail(projectResult.Errors);
                }

                _spbProject = projectResult.Value;

                _currentProjectService.Project = _spbProject.Project;

                return Result.Ok(_spbProject);
            }
            finally
            {
                _loadLock.Release();
            }
        }

        public async Task HandleSettingsChanged(SpbProjectSettings settings, CancellationToken ct)
        {
            await _loadLock.WaitAsync(ct);
            try
            {
                // Both are cleared under the lock so the cached and current projects change
                // together; settings are read afresh on the next load.
                _spbProject = null;
                _currentProjectService.Project = null;
            }
            finally
            {
                _loadLock.Release();
            }
        }
    }
}
