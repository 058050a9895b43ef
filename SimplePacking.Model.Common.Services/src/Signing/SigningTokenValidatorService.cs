using System;
using FluentResults;
using SimplePacking.Model.Common.Services.License;

namespace SimplePacking.Model.Common.Services.Signing
{
    public interface ISigningTokenValidatorService
    {
        /// <summary>
        /// Checks the licence token's signature, that it covers this device and that it is in
        /// force; gives the date it is valid to.
        /// </summary>
        Result ValidateTokenToUseOnDevice(byte[] token, string deviceCode, out DateTime? validTo);
    }

    public class SubscriptionExpiredError : Error
    {
    }

    /// <summary>
    /// The maker's key that signs licence tokens is not part of this code, so no token can be
    /// verified: every token is refused.
    /// </summary>
    internal class SigningTokenValidatorService : ISigningTokenValidatorService
    {
        public Result ValidateTokenToUseOnDevice(byte[] token, string deviceCode, out DateTime? validTo)
        {
            validTo = null;
            return Result.Fail(UnathorizedError.Instance);
        }
    }
}
