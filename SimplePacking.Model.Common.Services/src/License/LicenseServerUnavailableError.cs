/*
 * A FluentResults error type with no message, shared through one static instance.
 */
using FluentResults;

namespace SimplePacking.Model.Common.Services.License;

public class LicenseServerUnavailableError : Error
{
    public static LicenseServerUnavailableError Instance { get; } = new LicenseServerUnavailableError();
}
