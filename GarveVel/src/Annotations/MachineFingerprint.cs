using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using GarveVel.Text;
using Microsoft.Win32;

namespace GarveVel.Annotations
{
    internal static class MachineFingerprint
    {
        /// <summary>
        /// Computes a hex SHA-256 fingerprint from a stable machine signal.
        /// </summary>
        /// <returns>The hexadecimal SHA-256 hash of the chosen machine signal (a registry machine identifier on Windows if available, otherwise Environment.MachineName).</returns>
        public static string Compute()
        {
            // Falls back to the machine name when the registry id is unavailable, so renaming the
            // machine changes the fingerprint and invalidates cached tokens.
            string text = TryReadMachineId() ?? Environment.MachineName;
            using SHA256 sHA = SHA256.Create();
            // Hashing yields a fixed 64-character hex value whatever the source string's length.
            return ToHex(sHA.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Converts the provided byte sequence to a hexadecimal string.
        /// </summary>
        /// <param name="bytes">The bytes to encode as hexadecimal characters.</param>
        /// <returns>A hexadecimal string representing the input bytes, each byte formatted in turn with no separators.</returns>
        internal static string ToHex(byte[] bytes)
        {
            // Each byte becomes two characters, so the capacity is exact.
            StringBuilder stringBuilder = new StringBuilder(bytes.Length * 2);
            byte[] array = bytes;
            foreach (byte b in array)
            {
                stringBuilder.Append(b.ToString(StringTable.GetText7()));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Attempts to read the machine identifier from the registry; on non-Windows platforms returns null.
        /// </summary>
        /// <returns>The machine identifier string, or null if the platform is not Windows or the identifier could not be retrieved.</returns>
        private static string? TryReadMachineId()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return null;
            }
            try
            {
                return ReadMachineId();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Retrieves the machine identifier from the registry.
        /// </summary>
        /// <returns>The machine identifier string if present; otherwise, <c>null</c>.</returns>
        private static string? ReadMachineId()
        {
            RegistryKey localMachine = Registry.LocalMachine;
            string subkey = StringTable.GetText8();
            return localMachine.OpenSubKey(subkey)?.GetValue(StringTable.GetText9()) as string;
        }
    }
}
