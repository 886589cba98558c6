using System;
using System.IO;
using System.Text;

namespace GarveVel.Core
{
    /// <summary>
    /// Writes a file so a crash or mid-write power loss cannot leave a torn file:
    /// the content goes to a temporary file in the destination's folder and then
    /// replaces the destination in one step. <see cref="File.Move(string,string)"/>
    /// fails when a file already exists, and <see cref="File.Replace(string,string,string)"/>
    /// is the poorly named call that overwrites one. Both files live in the same
    /// folder, and so on the same volume, which is the precondition the OS needs
    /// for that replacement to be atomic.
    /// </summary>
    public static class AtomicFile
    {
        /// <summary>
        /// Encodes the text as UTF-8 without a BOM and writes it through the same
        /// temporary-file-then-replace path.
        /// </summary>
        public static void WriteAllText(string path, string contents)
        {
            // No BOM (Encoding.UTF8 would silently prepend three bytes a strict
            // parser rejects).
            WriteAllBytes(path, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false).GetBytes(contents));
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            // The path is made absolute so GetDirectoryName yields a real folder even for a bare
            // file name, and so the temporary file lands beside the destination.
            var destination = Path.GetFullPath(path);
            var folder = Path.GetDirectoryName(destination);
            // A no-op when the folder already exists; it lets the first save of a product create
            // its folder.
            Directory.CreateDirectory(folder);

            // CreateNew, not Create: the temporary name is unique, so an existing
            // file is never opened.
            var temporary = Path.Combine(
                folder, $".{Path.GetFileName(destination)}.{Guid.NewGuid():N}.tmp");
            // The finally removes the temporary file when the write or the move throws. After a
            // successful move it no longer exists, so the delete is a no-op.
            try
            {
                using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    // The whole buffer is written in one call; an empty array still produces an
                    // empty destination file.
                    stream.Write(bytes, 0, bytes.Length);
                    // Reach the disk before the name does. Closing the stream already
                    // flushes to the OS; this covers a power loss between here and there.
                    stream.Flush(flushToDisk: true);
                }
                // The rename happens only after the flush, so the destination holds either the old
                // content or the complete new content.
                FileMove.Overwrite(temporary, destination);
            }
            finally
            {
                // Runs on every path, success or failure, so a failed write leaves at most a stray
                // hidden .tmp file.
                TryDelete(temporary);
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                // A delete failure is swallowed so it cannot hide the exception that sent control
                // to the finally.
                if (File.Exists(path)) File.Delete(path);
            }
            catch (IOException)
            {
                // Best effort: a stray .tmp is harmless.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
