namespace GarveVel.Licensing
{
    /// <summary>
    /// Process-wide holder for the Pro content package's public key —
    /// the trust anchor that gates loading Pro code. Null means no Pro module is
    /// authorized, so Pro-tier code must never be loaded.
    /// </summary>
    public static class ProModuleKey
    {
        /// <summary>
        /// Volatile so a key set by the licensing thread is seen immediately by threads loading Pro
        /// code.
        /// </summary>
        private static volatile byte[]? current;

        /// <summary>The active content key, or null when Pro is not authorized.</summary>
        public static byte[]? Current => ProModuleKey.current;

        /// <summary>
        /// Internal so only the licensing service can grant or revoke Pro access; null revokes it.
        /// </summary>
        internal static void SetCurrent(byte[]? key)
        {
            ProModuleKey.current = key;
        }
    }
}
