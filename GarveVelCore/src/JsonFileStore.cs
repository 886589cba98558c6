using System;
using System.IO;
using System.Text.Json;

namespace GarveVel.Core
{
    /// <summary>
    /// Reads and writes a small JSON file with a fallback for anything missing. A
    /// corrupt file is moved aside rather than thrown at the caller, and the failure
    /// is reported through the callback the caller supplies.
    /// </summary>
    public static class JsonFileStore
    {
        /// <summary>
        /// Indented output keeps the settings files readable by hand.
        /// </summary>
        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions { WriteIndented = true };

        /// <summary>
        /// A missing file falls back silently. An unreadable or corrupt file falls back and is also
        /// reported through onError.
        /// </summary>
        public static T Load<T>(string path, Func<T> fallback, Action<string> onError = null) where T : class
        {
            var result = TryLoad<T>(path, out var value, out var error);
            if (result == LoadResult.Loaded) return value;
            if (result != LoadResult.Missing && error != null) onError?.Invoke(error);
            return fallback();
        }

        /// <summary>
        /// Reads a file the caller also needs to fall back from. A corrupt file is
        /// moved aside so the next save never clobbers it, and reported as
        /// Corrupt rather than Missing.
        /// </summary>
        public static LoadResult TryLoad<T>(string path, out T value, out string error) where T : class
        {
            value = null;
            error = null;

            string json;
            try
            {
                // A missing file is a normal first run, not an error.
                if (!File.Exists(path)) return LoadResult.Missing;
                json = File.ReadAllText(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException
                                       || ex is NotSupportedException || ex is System.Security.SecurityException)
            {
                error = $"Could not read {path}: {ex.Message}";
                // An unreadable file is left in place, because it may be locked only briefly.
                return LoadResult.Unreadable;
            }

            try
            {
                // A file whose JSON is the literal null deserializes to null and is treated the
                // same as corrupt content.
                value = JsonSerializer.Deserialize<T>(json);
                if (value != null) return LoadResult.Loaded;
                error = $"{path} is empty.";
            }
            catch (Exception ex) when (ex is JsonException || ex is NotSupportedException || ex is ArgumentException)
            {
                error = $"{path} is corrupt: {ex.Message}";
            }

            // Reached only for corrupt or null content, so the next Save writes a fresh file
            // instead of overwriting the evidence.
            QuarantineCorruptFile(path);
            return LoadResult.Corrupt;
        }

        public static void Save<T>(string path, T value)
        {
            AtomicFile.WriteAllText(path, JsonSerializer.Serialize(value, WriteOptions));
        }

        /// <summary>
        /// Keeps a corrupt file for inspection. An overwriting move, and a failure
        /// here is swallowed so it cannot escape through Load during startup.
        /// </summary>
        private static void QuarantineCorruptFile(string path)
        {
            try
            {
                // Stamped with local time to the second, so two corruptions within the same second
                // overwrite one another.
                FileMove.Overwrite(path, $"{path}.corrupt-{DateTime.Now:yyyyMMdd-HHmmss}");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
            }
        }
    }
}
