/*
 * Carries an authentication error code with its message; the message is also exposed as
 * ErrorDescription.
 */
using System;

namespace GameLauncher.Services.Auth;

public class SupabaseAuthException : Exception
{
    public string ErrorCode { get; }
    public string ErrorDescription { get; }

    public SupabaseAuthException(string errorCode, string message) : base(message)
    {
        ErrorCode = errorCode;
        ErrorDescription = message;
    }
}
