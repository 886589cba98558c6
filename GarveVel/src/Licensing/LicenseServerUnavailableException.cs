using System;
using System.Net;
using System.Net.Http;
using GarveVel.Core;

namespace GarveVel.Licensing;

/// <summary>
/// Thrown when the server is unreachable or answers with a server-side error. This always means
/// "try later" and is never evidence that the license is bad.
/// </summary>
public sealed class LicenseServerUnavailableException : HttpRequestException
{
    /// <summary>
    /// Kept apart from the base class's own status code, which this constructor does not set.
    /// </summary>
    private readonly HttpStatusCode? _statusCode;
    /// <summary>Present only for an HTTP error response; null when the server could not be reached.</summary>
    public HttpStatusCode? StatusCode => _statusCode;

    /// <summary>Used when the server answered with an HTTP error; null means the server could not be reached.</summary>
    public LicenseServerUnavailableException(HttpStatusCode? statusCode, Exception? inner = null)
        : base(statusCode is null
                ? SharedStrings.LicenseServerUnreachable
                : SharedStrings.Format(SharedStrings.LicenseServerErrorFormat, (int)statusCode.Value),
            inner)
    {
        _statusCode = statusCode;
    }
}
