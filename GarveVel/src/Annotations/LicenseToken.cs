using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarveVel.Annotations;

/// <summary>
/// The token's verified claims, as the application uses them. "Verified" means: signed by a key
/// this build trusts, and the signature is authentic.
/// </summary>
internal sealed class LicenseToken
{
    private string _product = string.Empty;
    private string _licenseId = string.Empty;
    private string _instanceId = string.Empty;
    private string _fingerprint = string.Empty;
    private string _nonce = string.Empty;
    private string _status = string.Empty;
    private DateTime _issuedAtUtc;
    private DateTime _expiresAtUtc;

    /// <summary>Product code the license is for.</summary>
    public string GetProduct() => _product;

    /// <summary>Sets the product code the license is for.</summary>
    public void SetProduct(string value) => _product = value;

    /// <summary>Stable identifier of the license record.</summary>
    public string GetLicenseId() => _licenseId;

    /// <summary>Sets the identifier of the license record.</summary>
    public void SetLicenseId(string value) => _licenseId = value;

    /// <summary>Activation record this token binds.</summary>
    public string GetInstanceId() => _instanceId;

    /// <summary>Sets the activation record this token binds.</summary>
    public void SetInstanceId(string value) => _instanceId = value;

    /// <summary>Fingerprint of the signed machine profile.</summary>
    public string GetFingerprint() => _fingerprint;

    /// <summary>Sets the fingerprint of the signed machine profile.</summary>
    public void SetFingerprint(string value) => _fingerprint = value;

    /// <summary>Challenge nonce echoed from activation or validation.</summary>
    public string GetNonce() => _nonce;

    /// <summary>Sets the challenge nonce.</summary>
    public void SetNonce(string value) => _nonce = value;

    /// <summary>License status as recorded at issue time.</summary>
    public string GetStatus() => _status;

    /// <summary>Sets the license status as recorded at issue time.</summary>
    public void SetStatus(string value) => _status = value;

    /// <summary>Issue time, UTC.</summary>
    public DateTime GetIssuedAtUtc() => _issuedAtUtc;

    /// <summary>Sets the issue time, UTC.</summary>
    public void SetIssuedAtUtc(DateTime value) => _issuedAtUtc = value;

    /// <summary>Expiry, UTC.</summary>
    public DateTime GetExpiresAtUtc() => _expiresAtUtc;

    /// <summary>Sets the expiry, UTC.</summary>
    public void SetExpiresAtUtc(DateTime value) => _expiresAtUtc = value;

    /// <summary>Public key carried in the token; null when the token has none.</summary>
    public byte[]? PublicKey { get; set; }
}

/// <summary>
/// Verifies the license tokens our provisioning side signs. Verification uses embedded public
/// keys only: a client verifies and never signs.
/// </summary>
internal static class TokenVerifier
{
    // SubjectPublicKeyInfo prefix for P-256 / uncompressed (RFC 5480). A trusted key is this prefix
    // followed by the raw uncompressed point.
    private static readonly byte[] EcP256SpkiPrefix =
    [
        0x30, 0x59, 0x30, 0x13, 0x06, 0x07, 0x2a, 0x86, 0x48, 0xce, 0x3d, 0x02, 0x01, 0x06, 0x08,
        0x2a, 0x86, 0x48, 0xce, 0x3d, 0x03, 0x01, 0x07, 0x03, 0x42, 0x00
    ];

    /// <summary>Supported token format version; anything else is rejected.</summary>
    private const int SupportedVersion = 1;

    /// <summary>Verifies a token against <paramref name="publicKeys" />. Null on a bad or unknown signature.</summary>
    public static LicenseToken? VerifyToken(string? token, IReadOnlyDictionary<string, byte[]> publicKeys)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }

        try
        {
            // The expected form is "payload.signature", both base64url, so any other dot count is
            // rejected before decoding.
            string[] parts = token.Split('.');
            if (parts.Length != 2)
            {
                return null;
            }

            TokenPayload? payload = JsonSerializer.Deserialize<TokenPayload>(Base64UrlDecode(parts[0]));
            // Version and kid are read before the signature is checked, only to pick the key; no
            // claim is trusted until VerifyData passes.
            if (payload?.Version != SupportedVersion || payload.KeyId is null)
            {
                return null;
            }

            if (!publicKeys.TryGetValue(payload.KeyId, out byte[] rawPublicKey))
            {
                return null; // A key we do not trust.
            }

            using ECDsa? ecdsa = EcP256PublicKey(rawPublicKey);
            if (ecdsa is null)
            {
                return null;
            }

            // The signature covers the ASCII bytes of the encoded payload segment as received, not
            // the decoded JSON, so re-encoding the payload would break verification.
            if (!ecdsa.VerifyData(Encoding.ASCII.GetBytes(parts[0]), Base64UrlDecode(parts[1]),
                    HashAlgorithmName.SHA256))
            {
                return null;
            }

            var result = new LicenseToken();
            // Missing claims become empty strings, so callers compare against empty instead of
            // checking for null.
            result.SetProduct(payload.Product ?? string.Empty);
            result.SetLicenseId(payload.LicenseId ?? string.Empty);
            result.SetInstanceId(payload.InstanceId ?? string.Empty);
            result.SetFingerprint(payload.Fingerprint ?? string.Empty);
            result.SetNonce(payload.Nonce ?? string.Empty);
            result.SetStatus(payload.Status ?? string.Empty);
            // Seconds since the Unix epoch; for example 1 becomes 00:00:01 UTC on 1 January 1970.
            // A value out of the range DateTimeOffset accepts throws ArgumentOutOfRangeException,
            // an ArgumentException caught below.
            result.SetIssuedAtUtc(DateTimeOffset.FromUnixTimeSeconds(payload.IssuedAt).UtcDateTime);
            result.SetExpiresAtUtc(DateTimeOffset.FromUnixTimeSeconds(payload.ExpiresAt).UtcDateTime);
            // This key is copied from the token only after the signature check; this method does
            // not verify anything with it.
            result.PublicKey = string.IsNullOrEmpty(payload.PublicKey) ? null : Convert.FromBase64String(payload.PublicKey);
            return result;
        }
        catch (Exception ex) when (ex is FormatException or JsonException or CryptographicException or ArgumentException)
        {
            return null;
        }
    }

    private static byte[] Base64UrlDecode(string value)
    {
        string padded = value.Replace('-', '+').Replace('_', '/');
        // Restores the padding base64url drops; a 10-character input gets (-10 % 4 + 4) % 4 = 2
        // '=' signs, while a multiple of 4 gets none.
        padded = padded.PadRight(padded.Length + (-padded.Length % 4 + 4) % 4, '=');
        return Convert.FromBase64String(padded);
    }

    /// <summary>Imports a P-256 public key given as the SubjectPublicKeyInfo prefix and an uncompressed point. Null if the input is not of that form.</summary>
    private static ECDsa? EcP256PublicKey(byte[] raw)
    {
        // The expected length is the 26-byte prefix plus 65 bytes, 91 in all, and byte 26 must be
        // 0x04, the uncompressed-point marker.
        if (raw.Length != EcP256SpkiPrefix.Length + 65 || raw[EcP256SpkiPrefix.Length] != 0x04) // body is 0x04 followed by 64 bytes
        {
            return null;
        }
        for (int i = 0; i < EcP256SpkiPrefix.Length; i++)
        {
            if (raw[i] != EcP256SpkiPrefix[i]) return null;
        }

        var x = new byte[32];
        var y = new byte[32];
        // X is the 32 bytes after the marker (offset 27), and Y the next 32 (offset 59).
        Buffer.BlockCopy(raw, EcP256SpkiPrefix.Length + 1, x, 0, 32);
        Buffer.BlockCopy(raw, EcP256SpkiPrefix.Length + 33, y, 0, 32);

        // An invalid point makes Create throw CryptographicException, which VerifyToken turns into
        // a null result.
        ECDsa key = ECDsa.Create(new ECParameters
        {
            Curve = ECCurve.NamedCurves.nistP256,
            Q = new ECPoint { X = x, Y = y }
        });
        return key;
    }

    /// <summary>A signed license payload as it appears on the wire.</summary>
    // Deserialization target constructed via JsonSerializer; setters are used by reflection only.
    private sealed class TokenPayload
    {
        [JsonPropertyName("v")]
        public int Version { get; set; }

        [JsonPropertyName("kid")]
        public string? KeyId { get; set; }

        [JsonPropertyName("product")]
        public string? Product { get; set; }

        [JsonPropertyName("license_id")]
        public string? LicenseId { get; set; }

        [JsonPropertyName("instance_id")]
        public string? InstanceId { get; set; }

        [JsonPropertyName("fp")]
        public string? Fingerprint { get; set; }

        [JsonPropertyName("nonce")]
        public string? Nonce { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("iat")]
        public long IssuedAt { get; set; }

        [JsonPropertyName("exp")]
        public long ExpiresAt { get; set; }

        [JsonPropertyName("pk")]
        public string? PublicKey { get; set; }
    }
}
