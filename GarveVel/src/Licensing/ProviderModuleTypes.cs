namespace GarveVel.Licensing;

/// <summary>
/// A pro module to claim, addressed by the provider's own identifiers.
/// </summary>
public sealed class ProModuleRef
{
    /// <summary>The provider master-key identifier.</summary>
    public string MasterId { get; }

    /// <summary>The provider module identifier within that master key.</summary>
    public string ModuleId { get; }

    /// <summary>The identifier reference for one module of one provider master key.</summary>
    public ProModuleRef(string masterId, string moduleId)
    {
        // Both identifiers are stored exactly as given, with no null, empty or format check, so
        // any validation falls to the caller or the server.
        MasterId = masterId;
        ModuleId = moduleId;
    }
}

/// <summary>What an online activation returned to the caller.</summary>
public class ProviderActivationResult
{
    /// <summary>True when the server activated the instance.</summary>
    public bool Succeeded { get; set; }

    /// <summary>A human-readable message when activation failed.</summary>
    public string? Error { get; set; }

    /// <summary>The signed token to store; empty unless <see cref="Succeeded" /> is true.</summary>
    public string Token { get; set; } = string.Empty;
}

/// <summary>What an online validation returned to the caller.</summary>
public class ProviderValidationResult
{
    /// <summary>True when the license validated.</summary>
    public bool IsValid { get; set; }

    /// <summary>A human-readable message when validation failed.</summary>
    public string? Error { get; set; }

    /// <summary>The signed token to store; empty unless <see cref="IsValid" /> is true.</summary>
    public string Token { get; set; } = string.Empty;
}
