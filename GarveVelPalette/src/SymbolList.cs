/*
 * Keeps a capped, ordered list of "pack|block" keys in a text file, one key per line. The
 * constructor loads the file, Touch and Toggle change the list and write it back at once, and
 * Resolve maps the keys onto the loaded symbols. Read and write errors are swallowed, so the list
 * then acts as empty or unsaved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GarveVel.Palette
{
    /// <summary>
    /// A symbol list: an ordered set of "pack|block" keys, most recent first.
    /// </summary>
    public sealed class SymbolList
    {
        private readonly string _path;
        private readonly int _max;
        private readonly List<string> _keys = new List<string>();

        public SymbolList(string path, int max)
        {
            _path = path;
            _max = max;
            try
            {
                // Only lines containing "|" count, and only the first max of them; duplicate lines
                // are kept.
                if (File.Exists(path)) _keys.AddRange(File.ReadAllLines(path).Where(l => l.Contains("|")).Take(max));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public IReadOnlyList<string> Keys => _keys;

        /// <summary>
        /// A symbol without an Owner gives "|Block", because a null id concatenates as empty.
        /// </summary>
        public static string KeyOf(PackSymbol s) => s.Owner?.Id + "|" + s.Block;

        public bool Contains(PackSymbol s) => _keys.Contains(KeyOf(s), StringComparer.OrdinalIgnoreCase);

        public void Touch(PackSymbol s)
        {
            string key = KeyOf(s);
            _keys.RemoveAll(k => k.Equals(key, StringComparison.OrdinalIgnoreCase));
            _keys.Insert(0, key);
            // Moves the key to the front and trims the tail: with max 3, touching D on [A,B,C]
            // gives [D,A,B].
            if (_keys.Count > _max) _keys.RemoveRange(_max, _keys.Count - _max);
            Save();
        }

        public void Toggle(PackSymbol s)
        {
            string key = KeyOf(s);
            // Removes the key if present, otherwise appends it at the end; unlike Touch, this does
            // not cap the list at max.
            if (_keys.RemoveAll(k => k.Equals(key, StringComparison.OrdinalIgnoreCase)) == 0) _keys.Add(key);
            Save();
        }

        private void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllLines(_path, _keys);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>Resolve the keys into symbols; missing packs drop out silently.</summary>
        public List<PackSymbol> Resolve(IEnumerable<PackSymbol> all)
        {
            var map = new Dictionary<string, PackSymbol>(StringComparer.OrdinalIgnoreCase);
            foreach (var s in all) map[KeyOf(s)] = s;
            // Keeps the list's order and drops keys with no loaded symbol; if two symbols share a
            // key, the last one mapped wins.
            return _keys.Where(map.ContainsKey).Select(k => map[k]).ToList();
        }
    }
}
