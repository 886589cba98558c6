using System;
using System.Reflection;

namespace GarveVel.Core
{
    /// <summary>
    /// The product's release version, read from the entry assembly as a
    /// three-part version.
    /// </summary>
    public static class AppVersion
    {
        // Read once: the entry assembly never changes version while running.
        public static string Current { get; } = Read();

        /// <summary>The version formatted for end users, eg. "v1.0.2".</summary>
        public static string Display => "v" + Current;

        private static string Read()
        {
            try
            {
                // GetEntryAssembly returns null when the process was started by unmanaged code, so
                // this assembly's version is used instead.
                return (Assembly.GetEntryAssembly() ?? typeof(AppVersion).Assembly)
                    .GetName().Version?.ToString(3) ?? "0.0.0";
            }
            catch (Exception)
            {
                // Reading the version must never stop the type initializer, so any failure becomes
                // the placeholder version.
                return "0.0.0";
            }
        }
    }
}
