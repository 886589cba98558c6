/*
 * Gives each test a fresh, uniquely named folder under the system temp folder and builds paths
 * inside it.
 */
using System;
using System.IO;

namespace GarveVel.Tests
{
    /// <summary>A temporary folder of the test's own, removed on dispose.</summary>
    internal sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "garvevel-test-" + Guid.NewGuid().ToString("N"));

        public TempFolder() => Directory.CreateDirectory(Path);

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            // Deletes recursively and skips the delete if the folder is already gone.
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }
}
