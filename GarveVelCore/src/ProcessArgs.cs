/*
 * Builds a ProcessStartInfo's Arguments string one argument at a time. Each argument is quoted so
 * the usual Windows command-line splitting gives back exactly that argument.
 */
using System.Diagnostics;
using System.Text;

namespace GarveVel.Core
{
    internal static class ProcessArgs
    {
        public static void Add(ProcessStartInfo info, string argument)
        {
            // A separator goes in only when something is already there, so the first argument has
            // no leading space.
            if (info.Arguments.Length > 0) info.Arguments += " ";
            info.Arguments += Quote(argument);
        }

        // https://learn.microsoft.com/dotnet/api/system.diagnostics.processstartinfo.arguments
        private static string Quote(string arg)
        {
            // An empty argument is quoted as "", so it still arrives as an argument.
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0) return arg;

            var q = new StringBuilder("\"");
            int slashes = 0;
            foreach (char c in arg)
            {
                // Backslashes are counted, not written yet. How many to write depends on whether a
                // quote follows them.
                if (c == '\\') { slashes++; continue; }
                // Before a quote, n backslashes become 2n+1 so the quote stays literal. For
                // example, a\"b becomes "a\\\"b".
                if (c == '"') q.Append('\\', slashes * 2 + 1).Append('"');
                else q.Append('\\', slashes).Append(c);
                slashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote still ends the argument. For
            // example, my dir\ becomes "my dir\\".
            q.Append('\\', slashes * 2).Append('"');
            return q.ToString();
        }
    }
}
