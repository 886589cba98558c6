using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using GarveVel.Text;
using Microsoft.Win32;

namespace GarveVel.Annotations;

/// <summary>
/// Windows-registry-backed <see cref="IOptionalTimestamp"/>. Stores the latest timestamp it has
/// been given under a key in the current user's hive, DPAPI-protected with the current user's
/// scope so it survives process restarts and is unreadable by other users on the machine. An
/// older timestamp never overwrites a newer one.
/// </summary>
internal sealed class RegistryLastSeenStore : IOptionalTimestamp
{
    /// <summary>
    /// The entropy must be identical on write and read, or Unprotect fails and the stored value
    /// reads as absent.
    /// </summary>
    private static readonly byte[] DpapiEntropy = Encoding.UTF8.GetBytes(StringTable.GetText15());

    private readonly string _keyPath;

    public RegistryLastSeenStore(string productName)
    {
        // Each product name gets its own key under the current user's hive, so products do not
        // share a timestamp.
        _keyPath = StringTable.GetText13() + productName;
    }

    public DateTime? GetTimestamp()
    {
        try
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_keyPath);
            if (key?.GetValue(StringTable.GetText14()) is not byte[] protectedBytes)
                return null;
            // The value holds the 8 bytes of DateTime.Ticks; a shorter array throws
            // ArgumentException and reads as absent.
            var ticks = BitConverter.ToInt64(ProtectedData.Unprotect(protectedBytes, DpapiEntropy, DataProtectionScope.CurrentUser), 0);
            return new DateTime(ticks, DateTimeKind.Utc);
        }
        // DPAPI ciphertext tampered with or undecipherable (wrong user/machine), a hostile registry
        // ACL, a corrupt value, or an I/O failure all read as "no stored timestamp".
        catch (Exception e) when (e is CryptographicException or ArgumentException or SecurityException
                                      or UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }

    public void SetTimestamp(DateTime utcDate)
    {
        try
        {
            var current = GetTimestamp();
            // Keeps the stored value monotonic: an equal or earlier timestamp leaves it untouched,
            // so the clock cannot be rolled back through this store.
            if (current is { } utc && utc >= utcDate) return;

            // Only ticks are stored, and the read rebuilds the value as UTC, so callers must pass
            // a UTC time.
            var encoded = BitConverter.GetBytes(utcDate.Ticks);
            var protectedBytes = ProtectedData.Protect(encoded, DpapiEntropy, DataProtectionScope.CurrentUser);
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_keyPath);
            key!.SetValue(StringTable.GetText14(), protectedBytes, RegistryValueKind.Binary);
        }
        // A failure to write is ignored.
        catch (Exception e) when (e is CryptographicException or SecurityException
                                      or UnauthorizedAccessException or IOException)
        {
        }
    }
}
