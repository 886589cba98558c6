using System;
using System.Collections.Generic;
using System.Linq;

namespace GarveVel.Palette
{
    /// <summary>
    /// Auto numbering for reference designators. A tag is a prefix (R, C, ...)
    /// plus a number; the next one is one past the largest number already used
    /// with that exact prefix.
    /// </summary>
    public static class TagNumbering
    {
        /// <summary>Sample tag without its trailing digits: "R12" → "R".</summary>
        public static string PrefixOf(string sampleTag)
        {
            // The trailing digits are cut from the trimmed tag, so " R12 " gives "R" and "12"
            // gives "".
            string s = sampleTag.Trim();
            int end = s.Length;
            while (end > 0 && char.IsDigit(s[end - 1])) end--;
            return s.Substring(0, end);
        }

        /// <summary>The 'e.g.' sample inside an attribute prompt, up to the first delimiter.</summary>
        public static string SampleFromPrompt(string prompt)
        {
            // The sample begins after "e.g." and its following spaces. For example, "Tag (e.g. R1,
            // C2)" gives "R1". A prompt without "e.g." gives "".
            int i = prompt.IndexOf("e.g.", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return "";
            string s = prompt.Substring(i + 4).TrimStart();
            int end = 0;
            while (end < s.Length && !char.IsWhiteSpace(s[end])
                                  && s[end] != ',' && s[end] != ';' && s[end] != ')') end++;
            return s.Substring(0, end);
        }

        /// <summary>The number of a tag only when it is exactly prefix plus digits.</summary>
        public static bool TryNumber(string tag, string prefix, out int number)
        {
            number = 0;
            string t = tag.Trim();
            // Also rejects the bare prefix, so "R" never counts as R0.
            if (t.Length <= prefix.Length) return false;
            if (!t.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return false;
            string rest = t.Substring(prefix.Length);
            // Rejects "R1A" and "RC1" under prefix "R", which keeps another prefix's tags out of
            // its count. The prefix itself matches case-insensitively.
            foreach (char c in rest) if (!char.IsDigit(c)) return false;
            // Digit runs too long for int fail here and are ignored.
            return int.TryParse(rest, out number);
        }

        /// <summary>Number a prefix's numbering starts from: "C101" → 101, "R" → 1.</summary>
        public static int FirstOf(string sampleTag)
        {
            string s = sampleTag.Trim();
            int start = s.Length;
            while (start > 0 && char.IsDigit(s[start - 1])) start--;
            int n;
            // Zero, overflow or no digits all give 1.
            return start < s.Length && int.TryParse(s.Substring(start), out n) && n > 0 ? n : 1;
        }

        /// <summary>The tag to give a new block: one past the largest number used, or first when none is used.</summary>
        public static string Next(string prefix, IEnumerable<string> existingTags, int first = 1)
        {
            // Unrelated or unparsable tags are skipped. For example, with R1, R7 and C3 under
            // prefix "R", the result is "R8".
            int highest = 0;
            foreach (var tag in existingTags)
            {
                int n;
                if (TryNumber(tag, prefix, out n) && n > highest) highest = n;
            }
            // Only when no tag numbered above 0 exists does numbering start at first. For example,
            // prefix "C" with first 101 gives "C101".
            return prefix + (highest == 0 ? first : highest + 1);
        }
    }
}
