using System.Text.Json.Serialization;

namespace GarveVel.Annotations;

/// <summary>
/// Request body for the license activation endpoint. <c>master_id</c> and <c>module_id</c>
/// target a Pro module and are empty for the base license.
/// </summary>
internal sealed class ActivateRequest
{
    /// <summary>
    /// Defaults to empty rather than null so the serialized body always carries every required
    /// field as a string.
    /// </summary>
    [JsonPropertyName("license_key")] public string LicenseKey { get; set; } = string.Empty;
    [JsonPropertyName("instance_name")] public string InstanceName { get; set; } = string.Empty;
    [JsonPropertyName("machine_fingerprint")] public string MachineFingerprint { get; set; } = string.Empty;
    [JsonPropertyName("nonce")] public string Nonce { get; set; } = string.Empty;
    /// <summary>
    /// Null for the base license; both identifiers come from the same Pro-module reference and are
    /// set or unset together.
    /// </summary>
    [JsonPropertyName("master_id")] public string? MasterId { get; set; }
    [JsonPropertyName("module_id")] public string? ModuleId { get; set; }
}

/// <summary>
/// Request body for the license validation endpoint. <c>instance_id</c> identifies the activated
/// instance.
/// </summary>
internal sealed class ValidateRequest
{
    [JsonPropertyName("license_key")] public string LicenseKey { get; set; } = string.Empty;
    /// <summary>
    /// Validation names the activated instance by id, whereas activation sends an instance name.
    /// </summary>
    [JsonPropertyName("instance_id")] public string InstanceId { get; set; } = string.Empty;
    [JsonPropertyName("machine_fingerprint")] public string MachineFingerprint { get; set; } = string.Empty;
    /// <summary>
    /// A nonce is sent with each validation as well as activation, so each request carries its own
    /// value.
    /// </summary>
    [JsonPropertyName("nonce")] public string Nonce { get; set; } = string.Empty;
    [JsonPropertyName("master_id")] public string? MasterId { get; set; }
    [JsonPropertyName("module_id")] public string? ModuleId { get; set; }
}

/// <summary>
/// Request body for the license deactivation endpoint. No Pro-module target.
/// </summary>
internal sealed class DeactivateRequest
{
    /// <summary>
    /// Deactivation sends only the key and instance id; there is no fingerprint or nonce, and no
    /// Pro-module fields.
    /// </summary>
    [JsonPropertyName("license_key")] public string LicenseKey { get; set; } = string.Empty;
    [JsonPropertyName("instance_id")] public string InstanceId { get; set; } = string.Empty;
}
