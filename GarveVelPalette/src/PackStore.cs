/*
 * Reads symbol pack manifests from disk and keeps one pack per id. Discover walks the immediate
 * subfolders of each root. Load deserializes a pack.json into Pack, PackGroup and PackSymbol
 * objects, records the pack's folder and links each symbol back to its pack. CompareVersions
 * decides which copy of a duplicate id is kept. Localized titles and names are JSON objects keyed
 * by locale and are read through Locales.Pick.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace GarveVel.Palette
{
    [DataContract]
    public sealed class Pack
    {
        [DataMember(Name = "id")] public string Id { get; set; } = "";
        [DataMember(Name = "version")] public string Version { get; set; } = "0";
        [DataMember(Name = "titles")] public Dictionary<string, string> Titles { get; set; } = new Dictionary<string, string>();
        [DataMember(Name = "family")] public string Family { get; set; } = "";
        [DataMember(Name = "dwg")] public string Dwg { get; set; } = "";
        [DataMember(Name = "unit")] public string Unit { get; set; } = "mm";
        [DataMember(Name = "scaleMode")] public string ScaleMode { get; set; } = "drawing";
        [DataMember(Name = "rotateStep")] public int RotateStep { get; set; } = 90;
        [DataMember(Name = "entitlement")] public string Entitlement { get; set; } = "";
        [DataMember(Name = "groups")] public List<PackGroup> Groups { get; set; } = new List<PackGroup>();
        [DataMember(Name = "symbols")] public List<PackSymbol> Symbols { get; set; } = new List<PackSymbol>();

        /// <summary>Pack folder on disk. Not serialized.</summary>
        public string Folder { get; set; } = "";

        /// <summary>
        /// Falls back to the English title and then to Id when this locale's title is missing or
        /// empty.
        /// </summary>
        public string Title(string locale) => Locales.Pick(Titles, locale, Id);

        // The serializer runs no constructor, so the initializers' defaults are applied here.
        [OnDeserializing] private void Defaults(StreamingContext context) => GetType().GetConstructor(Type.EmptyTypes).Invoke(this, null);
    }

    [DataContract]
    public sealed class PackGroup
    {
        [DataMember(Name = "name")] public string Name { get; set; } = "";
        [DataMember(Name = "names")] public Dictionary<string, string> Names { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Same fallback order: this locale, then English, then the plain Name.
        /// </summary>
        public string Display(string locale) => Locales.Pick(Names, locale, Name);

        // The serializer runs no constructor, so the initializers' defaults are applied here.
        [OnDeserializing] private void Defaults(StreamingContext context) => GetType().GetConstructor(Type.EmptyTypes).Invoke(this, null);
    }

    [DataContract]
    public sealed class PackSymbol
    {
        [DataMember(Name = "block")] public string Block { get; set; } = "";
        [DataMember(Name = "name")] public string Name { get; set; } = "";
        [DataMember(Name = "group")] public string Group { get; set; } = "";
        [DataMember(Name = "names")] public Dictionary<string, string> Names { get; set; } = new Dictionary<string, string>();
        [DataMember(Name = "tag")] public string Tag { get; set; } = "";
        [DataMember(Name = "thumb")] public string Thumb { get; set; } = "";
        /// <summary>
        /// Absent in JSON means false, so a symbol needs its pack's entitlement unless it is marked
        /// free.
        /// </summary>
        [DataMember(Name = "free")] public bool Free { get; set; }

        /// <summary>The pack this symbol belongs to. Not serialized.</summary>
        public Pack Owner { get; set; }

        /// <summary>
        /// Same fallback as the pack title: this locale, then English, then Name.
        /// </summary>
        public string Display(string locale) => Locales.Pick(Names, locale, Name);

        /// <summary>The entitlement a symbol needs, or "" when it is free.</summary>
        public string RequiredEntitlement => !Free && Owner != null ? Owner.Entitlement : "";

        // The serializer runs no constructor, so the initializers' defaults are applied here.
        [OnDeserializing] private void Defaults(StreamingContext context) => GetType().GetConstructor(Type.EmptyTypes).Invoke(this, null);
    }

    /// <summary>
    /// Symbol packs are plain folders under a pack root, each holding a pack.json
    /// and a DWG of block definitions.
    /// </summary>
    public static class PackStore
    {
        public const string PackFile = "pack.json";

        public static List<Pack> Discover(IEnumerable<string> roots)
        {
            var found = new Dictionary<string, Pack>(StringComparer.OrdinalIgnoreCase);
            foreach (string root in roots)
            {
                // Missing roots are skipped, so the list may name folders that do not exist yet.
                if (!Directory.Exists(root)) continue;
                foreach (string dir in Directory.GetDirectories(root))
                {
                    string json = Path.Combine(dir, PackFile);
                    if (!File.Exists(json)) continue;
                    Pack pack;
                    try
                    {
                        // A manifest that cannot be read or parsed is skipped without stopping the
                        // scan.
                        pack = Load(json);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // A pack needs a non-empty id and an existing DWG. An empty Dwg combines to
                    // the folder itself, which File.Exists rejects because it is a directory.
                    if (pack == null || pack.Id.Length == 0 || !File.Exists(Path.Combine(dir, pack.Dwg))) continue;
                    Pack existing;
                    // Ids compare case-insensitively. A later copy replaces the kept one only when
                    // its version is strictly higher, so on equal versions the copy found first,
                    // from the earlier root, wins.
                    if (!found.TryGetValue(pack.Id, out existing) || CompareVersions(existing.Version, pack.Version) < 0)
                    {
                        found[pack.Id] = pack;
                    }
                }
            }
            // Output is ordered by Family, then by Id, both ignoring case.
            return found.Values.OrderBy(p => p.Family, StringComparer.OrdinalIgnoreCase)
                        .ThenBy(p => p.Id, StringComparer.OrdinalIgnoreCase)
                        .ToList();
        }

        public static Pack Load(string packJsonPath)
        {
            var serializer = new DataContractJsonSerializer(typeof(Pack),
                new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            using (var fs = File.OpenRead(packJsonPath))
            {
                var pack = (Pack)serializer.ReadObject(fs);
                if (pack == null) return null;
                // Stored as an absolute directory even when packJsonPath is relative.
                pack.Folder = Path.GetDirectoryName(Path.GetFullPath(packJsonPath)) ?? "";
                // Owner is not serialized, so it is set here; RequiredEntitlement and SymbolList
                // keys depend on it.
                foreach (var s in pack.Symbols) s.Owner = pack;
                return pack;
            }
        }

        /// <summary>Compares two versions; missing parts count as 0. Versions are dotted numbers.</summary>
        public static int CompareVersions(string a, string b)
        {
            var pa = a.Split('.');
            var pb = b.Split('.');
            // Walks as many parts as the longer version has, and the shorter one's missing parts
            // count as 0, so "2" equals "2.0".
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                int va = 0, vb = 0;
                // A part that is not a number parses as 0, so "1.beta" compares equal to "1.0".
                if (i < pa.Length) int.TryParse(pa[i], out va);
                if (i < pb.Length) int.TryParse(pb[i], out vb);
                // Parts compare as numbers, not text: "1.10" against "1.9" stops at 10 > 9 and
                // returns a positive value.
                if (va != vb) return va.CompareTo(vb);
            }
            return 0;
        }
    }
}
