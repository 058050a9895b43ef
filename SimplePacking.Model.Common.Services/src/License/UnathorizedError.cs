/*
 * A second FluentResults error type with no message, also shared through one static instance.
 */
using FluentResults;

namespace SimplePacking.Model.Common.Services.License;

public class UnathorizedError : Error
{
    public static UnathorizedError Instance { get; } = new UnathorizedError();
}
