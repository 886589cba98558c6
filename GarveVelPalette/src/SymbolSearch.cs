/*
 * Filters and ranks symbols against a typed query. Find splits the query into words, keeps a
 * symbol only when every word scores above zero, and adds up the word scores. Score takes the best
 * field match for one word, and ScoreText weights a single field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarveVel.Palette
{
    public static class SymbolSearch
    {
        /// <summary>
        /// Ranked, case-insensitive substring search over display name, names in
        /// every locale, block name and group. A query of several words means
        /// "all of them".
        /// </summary>
        public static List<PackSymbol> Find(IEnumerable<PackSymbol> symbols, string query,
                                            string locale, int limit = 300)
        {
            // Hyphens and underscores split words too, so "fuse-holder" searches for "fuse" and
            // "holder".
            string[] words = query.Split(new[] { ' ', '\t', '-', '_' },
                StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.ToLowerInvariant()).ToArray();
            // A blank query returns no symbols rather than all of them.
            if (words.Length == 0) return new List<PackSymbol>();

            var scored = new List<KeyValuePair<int, PackSymbol>>();
            foreach (var sym in symbols)
            {
                int total = 0;
                bool matchedAll = true;
                foreach (string w in words)
                {
                    int s = Score(sym, w, locale);
                    if (s == 0) { matchedAll = false; break; }
                    total += s;
                }
                if (matchedAll) scored.Add(new KeyValuePair<int, PackSymbol>(total, sym));
            }
            // Highest total first; ties keep input order because OrderByDescending is a stable
            // sort.
            return scored.OrderByDescending(p => p.Key).Take(limit).Select(p => p.Value).ToList();
        }

        private static int Score(PackSymbol sym, string word, string locale)
        {
            int best = 0;
            // Only the best field counts for a word, not the sum, so a word matching both the
            // display name and Name still scores at most 45.
            best = Math.Max(best, ScoreText(sym.Display(locale), word, 40));
            best = Math.Max(best, ScoreText(sym.Name, word, 30));
            foreach (var n in sym.Names.Values) best = Math.Max(best, ScoreText(n, word, 20));
            best = Math.Max(best, ScoreText(sym.Block, word, 10));
            best = Math.Max(best, ScoreText(sym.Group, word, 5));
            return best;
        }

        private static int ScoreText(string text, string word, int weight)
        {
            if (text.Length == 0) return 0;
            int at = text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            if (at < 0) return 0;
            bool atWordStart = at == 0 || !char.IsLetterOrDigit(text[at - 1]);
            // A match at a word start adds 5 to the weight: "res" in display name "Resistor"
            // scores 45, while "sis" scores 40.
            return atWordStart ? weight + 5 : weight;
        }
    }
}
