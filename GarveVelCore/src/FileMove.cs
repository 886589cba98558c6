using System.IO;

namespace GarveVel.Core
{
    /// <summary>
    /// Overwriting move. <see cref="File.Move(string,string)"/> refuses an existing
    /// destination, and <see cref="File.Replace(string,string,string)"/> is the call
    /// that overwrites one.
    /// </summary>
    internal static class FileMove
    {
        /// <summary>
        /// Callers pass a source and destination in the same folder.
        /// </summary>
        public static void Overwrite(string source, string destination)
        {
            // File.Replace requires an existing destination, hence the branch. A null backup name
            // means no backup copy is kept.
            if (File.Exists(destination)) File.Replace(source, destination, null);
            else File.Move(source, destination);
        }
    }
}
