/*
 * Builds throwaway pack folders on disk and checks how the palette discovers packs, searches
 * symbols and keeps recent and favourite lists. It also checks scale choices, tag numbering,
 * locale mapping and the localized string table. Each test gets its own temporary folders, so the
 * tests share no state.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GarveVel.Palette;
using Xunit;

namespace GarveVel.Tests
{
    public class PaletteTests
    {
        /// <summary>
        /// Creates the folder if needed and writes the pack manifest under the name the store looks
        /// for; withDwg false leaves out the drawing file, so the store can be shown rejecting such
        /// a pack.
        /// </summary>
        private static void WritePack(string root, string folder, string json, bool withDwg = true)
        {
            string dir = Path.Combine(root, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, PackStore.PackFile), json);
            if (withDwg) File.WriteAllText(Path.Combine(dir, "blocks.dwg"), "{}");
        }

        /// <summary>
        /// Every pack built here has one symbol with block RES, which the Discover test relies on
        /// when it calls Single on the symbols.
        /// </summary>
        private static string PackJson(string id, string version, string family) =>
            "{\"id\":\"" + id + "\",\"version\":\"" + version + "\",\"family\":\"" + family + "\",\"dwg\":\"blocks.dwg\"," +
            "\"symbols\":[{\"block\":\"RES\",\"name\":\"Resistor\"}]}";

        [Fact]
        public void Discover_keeps_the_higher_version_skips_broken_packs_and_sorts()
        {
            using var a = new TempFolder();
            using var b = new TempFolder();
            WritePack(a.Path, "elec", PackJson("elec", "1.2", "Electrical"));
            // Same id in other letter case, so it competes with the pack above; 1.10 has to beat
            // 1.2, which a plain string comparison would get wrong.
            WritePack(b.Path, "elec-new", PackJson("ELEC", "1.10", "Electrical"));
            WritePack(b.Path, "air", PackJson("air", "1", "Air"));
            WritePack(b.Path, "beam", PackJson("beam", "1", "Electrical"));
            // The manifest names blocks.dwg, but the file is not written, so this pack is expected
            // to be dropped.
            WritePack(a.Path, "nodwg", PackJson("nodwg", "1", "Air"), withDwg: false);
            WritePack(a.Path, "broken", "{ not json");
            // Has no version, family or groups, so the defaults checked further down come from
            // this pack.
            WritePack(a.Path, "minimal", "{\"id\":\"min\",\"dwg\":\"blocks.dwg\",\"symbols\":[{\"block\":\"M1\",\"name\":\"Motor\"}]}");
            WritePack(a.Path, "no-dwg-field", "{\"id\":\"nodwgfield\"}");
            WritePack(a.Path, "no-id", "{\"dwg\":\"blocks.dwg\"}");
            // Ties with "min" at version "0", and the expected folder shows that the copy in the
            // first root is kept.
            WritePack(b.Path, "min-copy", "{\"id\":\"MIN\",\"version\":\"0\",\"dwg\":\"blocks.dwg\",\"symbols\":[]}");

            // The third root does not exist and is expected to be skipped without an error.
            List<Pack> packs = PackStore.Discover(new[] { a.Path, b.Path, Path.Combine(a.Path, "absent") });

            // Broken, id-less, dwg-less and superseded packs are gone; the family-less pack comes
            // first, then Air, then the two Electrical packs by id.
            Assert.Equal(new[] { "min", "air", "beam", "ELEC" }, packs.Select(p => p.Id));
            Pack elec = packs[3];
            Assert.Equal("1.10", elec.Version);
            Assert.Equal(Path.Combine(b.Path, "elec-new"), elec.Folder);
            // The loader sets each symbol's Owner back to the pack object that was kept.
            Assert.Same(elec, elec.Symbols.Single().Owner);

            Pack min = packs[0];
            Assert.Equal(Path.Combine(a.Path, "minimal"), min.Folder);
            Assert.Equal(("0", 90, "drawing", ""), (min.Version, min.RotateStep, min.ScaleMode, min.Entitlement));
            Assert.Empty(min.Groups);
            Assert.Equal(min.Symbols, SymbolSearch.Find(min.Symbols, "motor", "en"));
        }

        /// <summary>
        /// A symbol's list key is "packId|block", so identical blocks in different packs stay
        /// distinct.
        /// </summary>
        private static PackSymbol Symbol(string block, string name, string packId = "p") =>
            new PackSymbol { Block = block, Name = name, Owner = new Pack { Id = packId } };

        [Fact]
        public void Find_needs_every_word_and_ranks_a_display_name_word_start_first()
        {
            var byBlock = Symbol("RELAY", "Coil K");
            var byName = Symbol("K2", "Coil relay");
            var other = Symbol("LAMP", "Lamp relay");
            var symbols = new[] { byBlock, byName, other };

            // Both words must match. Only byName has "re" at the start of a display-name word, so
            // it ranks above byBlock, which matches "re" only on its block name RELAY. The lamp
            // has no "coil" and drops out.
            Assert.Equal(new[] { byName, byBlock }, SymbolSearch.Find(symbols, "coil re", "en"));
            // Spaces and a dash alone give no search words, and that yields no results rather than
            // every symbol.
            Assert.Empty(SymbolSearch.Find(symbols, "  - ", "en"));
        }

        [Fact]
        public void SymbolList_touches_trims_toggles_persists_and_resolves()
        {
            using var tmp = new TempFolder();
            string file = tmp.File("sub/recent.txt");
            var a = Symbol("A", "a");
            var b = Symbol("B", "b");
            var c = Symbol("C", "c");
            // Holds at most 2 touched keys and saves them to the file; the missing "sub" folder
            // has to be created on save.
            var list = new SymbolList(file, 2);
            list.Touch(a);
            list.Touch(b);
            list.Touch(a);
            list.Touch(c);
            // Touch puts a symbol first and trims the oldest: a, b, a, c leaves C then A, and B
            // falls off the end.
            Assert.Equal(new[] { "p|C", "p|A" }, list.Keys);
            // A fresh instance reads the same keys back from the file.
            Assert.Equal(new[] { "p|C", "p|A" }, new SymbolList(file, 2).Keys);

            list.Toggle(b);
            Assert.True(list.Contains(b));
            list.Toggle(c);
            // Toggle appended B after A, so the list briefly held three keys; toggling C then
            // removed it.
            Assert.Equal(new[] { "p|A", "p|B" }, list.Keys);

            var gone = Symbol("A", "a", packId: "removed");
            // The key "removed|A" is not in the list, so only b resolves.
            Assert.Equal(new[] { b }, list.Resolve(new[] { gone, b }));
        }

        [Fact]
        public void Scale_resolves_real_auto_and_typed_choices()
        {
            // In "real" mode the last argument comes back as is, and the choice "50" is ignored.
            Assert.Equal(0.001, SymbolScale.Resolve("50", 20, false, "real", 0.001));
            // "auto" multiplies 20 by the unit 0.1, giving 2.
            Assert.Equal(20 * 0.1, SymbolScale.Resolve("auto", 20, false, "drawing", 0.1), 10);
            // With the flag true, "auto" gives 1 instead of 20 × 1.
            Assert.Equal(1.0, SymbolScale.Resolve("auto", 20, true, "drawing", 1));
            Assert.Equal(50.0, SymbolScale.Resolve("x50", 20, false, "drawing", 1));
            Assert.Equal(2.5, SymbolScale.Factor("2.5", 1, false));
            // Text that is not a number falls back to a factor of 1.
            Assert.Equal(1.0, SymbolScale.Factor("big", 20, false));
        }

        [Fact]
        public void Tags_number_after_the_highest_of_the_same_prefix()
        {
            // R2A has a non-digit suffix and C3 has another prefix, so only R1 and R7 count and
            // the next tag is R8.
            Assert.Equal("R8", TagNumbering.Next("R", new[] { "R1", "R7", "C3", "R2A" }));
            // No C tags exist, so numbering starts at the number taken from the sample C101.
            Assert.Equal("C101", TagNumbering.Next("C", new[] { "R1" }, TagNumbering.FirstOf("C101")));
            Assert.Equal(1, TagNumbering.FirstOf("R"));
            Assert.Equal("R1", TagNumbering.SampleFromPrompt("Tag (e.g. R1, C2)"));
            Assert.Equal("", TagNumbering.SampleFromPrompt("Tag"));
            // Spaces are trimmed and trailing digits dropped, and the leading dash stays part of
            // the prefix.
            Assert.Equal("-Q", TagNumbering.PrefixOf(" -Q12 "));
        }

        [Fact]
        public void Locales_map_cultures_and_pick_with_english_fallback()
        {
            Assert.Equal("zh-Hant", Locales.FromCulture(new CultureInfo("zh-TW")));
            Assert.Equal("zh-Hans", Locales.FromCulture(new CultureInfo("zh-CN")));
            Assert.Equal("de", Locales.FromCulture(new CultureInfo("de-AT")));
            // A culture without its own locale falls back to English.
            Assert.Equal("en", Locales.FromCulture(new CultureInfo("pt-BR")));

            var texts = new Dictionary<string, string> { ["en"] = "Relay", ["de"] = "" };
            // An empty German text counts as missing, so the English one is used.
            Assert.Equal("Relay", Locales.Pick(texts, "de", "x"));
            Assert.Equal("x", Locales.Pick(new Dictionary<string, string>(), "de", "x"));
        }

        [Fact]
        public void Strings_fall_back_and_every_row_has_a_text_per_locale()
        {
            Assert.Equal("no-such-key", Strings.Get("no-such-key", "de"));
            Assert.Equal(Strings.Get("ok", "en"), Strings.Get("ok", "xx"));
            Assert.Equal("Abbrechen", Strings.Get("cancel", "de"));

            // Reads the private static Table by reflection so that every row can be checked.
            var table = (Dictionary<string, string[]>)typeof(Strings)
                .GetField("Table", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null);
            // Each row needs one text per locale, in the same count as Locales.All.
            Assert.All(table, row => Assert.Equal(Locales.All.Length, row.Value.Length));
        }
    }
}
