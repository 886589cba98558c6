using System;
using System.Collections.Generic;
using GarveVel.Text;

namespace GarveVel.Annotations;

/// <summary>
/// The license-signing public keys this build trusts, keyed by <c>kid</c>.
/// Embedded.
/// </summary>
internal static class PublicKeyRegistry
{
    /// <summary>
    /// One trusted key only; a token whose kid is not a key here fails verification.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, byte[]> PublicKeys = new Dictionary<string, byte[]>
    {
        [StringTable.GetText3()] = Convert.FromBase64String(StringTable.GetText4())
    };

    public static IReadOnlyDictionary<string, byte[]> GetPublicKeys() => PublicKeys;
}
