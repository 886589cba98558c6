using System;

namespace GarveVel.Licensing;

/// <summary>A superset carrier for license state across online and offline paths.</summary>
public class LicenseCheckResult
{
    /// <summary>Overall status, after cache and grace-window considerations.</summary>
    public LicenseStatus Status { get; set; }

    /// <summary>A human-readable message for dialogs and the startup banner.</summary>
    public string? Message { get; set; }

    /// <summary>When the paid license expires, when the server told us.</summary>
    public DateTime? ExpiresAtUtc { get; set; }

    /// <summary>The specific reason a license is not valid. <see cref="LicenseIssue.None" /> when it is.</summary>
    public LicenseIssue Issue { get; set; }

    /// <summary>End of the offline grace window, when the check is in one.</summary>
    public DateTime? GraceEndsAtUtc { get; set; }
}
