using System.Text.Json.Serialization;

namespace GarveVel.Licensing;

/// <summary>
/// Response to a license activation request. On success <see cref="Token"/> carries the
/// activation token; on failure <see cref="Error"/> carries the reason.
/// </summary>
public class LicenseActivateResponse
{
    /// <summary>
    /// Only this flag and the presence of a token decide success; an activated response without a
    /// token still fails.
    /// </summary>
    [JsonPropertyName("activated")] public bool Activated { get; set; }
    /// <summary>
    /// Shown to the user as the failure reason when present; otherwise a generic activation-failed
    /// message is used.
    /// </summary>
    [JsonPropertyName("error")] public string? Error { get; set; }

    /// <summary>
    /// Activation token; a response without one is treated as a failed activation.
    /// </summary>
    [JsonPropertyName("token")] public string? Token { get; set; }
}

/// <summary>
/// Response to a license validation request. <c>valid == false</c> is reported as a license that
/// is no longer valid, with <see cref="Error"/> as the reason when the service gives one.
/// </summary>
public class LicenseValidateResponse
{
    /// <summary>
    /// Checked before the token, so a refused license reports the service's reason rather than a
    /// verification failure.
    /// </summary>
    [JsonPropertyName("valid")] public bool Valid { get; set; }
    [JsonPropertyName("error")] public string? Error { get; set; }

    /// <summary>
    /// Fresh activation token for this validation; a valid response without one is treated as a
    /// failed verification.
    /// </summary>
    [JsonPropertyName("token")] public string? Token { get; set; }
}

/// <summary>
/// Response to a license deactivation request.
/// </summary>
public class LicenseDeactivateResponse
{
    /// <summary>
    /// Anything other than true makes the deactivation throw, carrying this error when given.
    /// </summary>
    [JsonPropertyName("deactivated")] public bool Deactivated { get; set; }
    [JsonPropertyName("error")] public string? Error { get; set; }
}
