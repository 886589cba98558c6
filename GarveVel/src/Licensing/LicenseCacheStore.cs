using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GarveVel.Core;
using GarveVel.Text;

namespace GarveVel.Licensing;

/// <summary>
/// Stores the local license cache as a DPAPI-protected file, reading a legacy JSON copy once and
/// migrating it to the protected form.
/// </summary>
public sealed class LicenseCacheStore
{
    // DPAPI entropy. Changing these bytes invalidates every existing cache, so they are fixed once
    // shipped.
    private static readonly byte[] AppEntropy = Encoding.UTF8.GetBytes(StringTable.GetText2());

    private const string ProtectedFileName = "license.dat";
    private const string LegacyFileName = "license.json";
    private readonly string _folderPath;

    /// <summary>Stores the cache under <paramref name="folderPath" />.</summary>
    public LicenseCacheStore(string folderPath)
    {
        _folderPath = folderPath;
    }

    /// <summary>Creates the store for a product's per-user AppData folder.</summary>
    public static LicenseCacheStore ForProduct(string productFolderName) =>
        new(AppDataPaths.ProductFolder(productFolderName));

    private string ProtectedPath => Path.Combine(_folderPath, ProtectedFileName);

    private string LegacyPath => Path.Combine(_folderPath, LegacyFileName);

    /// <summary>Loads the cache, reporting whether it is present and usable.</summary>
    public LicenseCacheState Load(out LocalLicenseCache? cache)
    {
        cache = null;

        // New install: DPAPI-protected. Always distinguish "no cache" from "one is there but we cannot
        // read it", so damage is never silently treated as a fresh install.
        if (File.Exists(ProtectedPath))
        {
            try
            {
                // Unprotect with CurrentUser scope and the fixed entropy only opens files written
                // by this same user through Save; a cache copied from another account or machine
                // lands in Unreadable.
                byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(ProtectedPath), AppEntropy, DataProtectionScope.CurrentUser);
                cache = JsonSerializer.Deserialize<LocalLicenseCache>(plain);
                // A payload that deserializes to JSON null counts as damage, not as a missing
                // cache.
                return cache is null ? LicenseCacheState.Unreadable : LicenseCacheState.Loaded;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or JsonException)
            {
                // Only these four failure kinds become Unreadable; any other exception propagates
                // to the caller.
                return LicenseCacheState.Unreadable;
            }
        }

        // Upgrade path: a pre-protected install keeps its offline grace instead of needing a
        // deactivation round-trip, and it is re-written as protected right away.
        LoadResult legacy = JsonFileStore.TryLoad(LegacyPath, out LocalLicenseCache? legacyCache, out string legacyError);
        switch (legacy)
        {
            case LoadResult.Loaded:
                // The legacy copy is returned even when the protected rewrite below fails, so the
                // caller still gets a usable cache.
                cache = legacyCache;
                MirrorSafely(legacyCache!);
                return LicenseCacheState.Loaded;
            case LoadResult.Missing:
                return LicenseCacheState.Missing;
            // Any legacy result other than Loaded or Missing is treated as damage, never as a
            // fresh install.
            default:
                return LicenseCacheState.Unreadable;
        }
    }

    /// <summary>Writes the cache protected.</summary>
    public void Save(LocalLicenseCache cache)
    {
        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(cache);
        // Always writes the protected file; it never touches the legacy copy, which only
        // MirrorSafely and Clear remove.
        AtomicFile.WriteAllBytes(ProtectedPath, ProtectedData.Protect(bytes, AppEntropy, DataProtectionScope.CurrentUser));
    }

    /// <summary>Removes both the protected cache and any legacy copy.</summary>
    public void Clear()
    {
        RemoveIfPresent(ProtectedPath);
        RemoveIfPresent(LegacyPath);
    }

    private void MirrorSafely(LocalLicenseCache cache)
    {
        // Best-effort: if this fails, the next validation's own Save will protect it.
        try
        {
            Save(cache);
            // The legacy copy is deleted only after Save returned, so a failed write keeps the
            // plain copy for the next Load.
            RemoveIfPresent(LegacyPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException)
        {
            // Ignore a failed upgrade write.
        }
    }

    /// <summary>
    /// Missing files are skipped, so Clear can run repeatedly or on a folder that never had a
    /// cache.
    /// </summary>
    private static void RemoveIfPresent(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
