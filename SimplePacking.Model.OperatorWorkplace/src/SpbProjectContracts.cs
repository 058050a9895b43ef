/*
 * Contracts for two project services, one loading from a named file and one returning a project
 * without arguments, both reporting failure through a FluentResults Result. The error types are a
 * shared not-found instance, a missing-file error whose message is the file name, and an
 * ExceptionalError wrapping an exception from legacy loading.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using SimplePacking.Model.OperatorWorkplace.Model;

namespace SimplePacking.Model.OperatorWorkplace.Services.ForProject
{
    public interface ISpbProjectLoaderService
    {
        Task<Result<SpbProject>> LoadSpbProjectAsync(string fileName, CancellationToken ct);
    }

    public interface ISpbProjectProviderService
    {
        Task<Result<SpbProject>> GetSpbProjectAsync(CancellationToken ct);
    }

    public class SpbFileProjectNotFoundError : Error
    {
        /// <summary>
        /// One shared instance, so every not-found failure carries the same error object.
        /// </summary>
        public static SpbFileProjectNotFoundError Instance { get; } = new SpbFileProjectNotFoundError();
    }

    public class RequiredFileMissedError : Error
    {
        public RequiredFileMissedError(string missedFile)
            : base(missedFile)
        {
            MissedFile = missedFile;
        }

        public string MissedFile { get; }
    }

    public class LegacyProjectLoadingError : ExceptionalError
    {
        public LegacyProjectLoadingError(Exception e)
            : base(e)
        {
        }
    }
}
