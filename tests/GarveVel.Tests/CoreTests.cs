/*
 * Checks the core helpers against fixed expectations: when the rating prompt may appear, that a
 * cancelled rating send gives false, how rating state and JSON settings files load, save and set
 * corrupt data aside, how website links are built, and how process arguments are quoted. Times are
 * offsets from one fixed UTC instant, so the rating gates are checked on exact day counts. Tests
 * that touch disk keep to a folder of their own: either a TempFolder disposed at the end, or a
 * product folder with a fresh GUID in its name that is deleted in a finally block. The test that
 * changes the UI culture puts it back the same way.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GarveVel.Core;
using Xunit;

namespace GarveVel.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// A fixed UTC start, so that AddDays gives whole-day gaps that do not depend on when or
        /// where the test runs.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Records every success at the same instant with the third argument false, so the only
        /// variables left in a case are the count and the day it is checked on.
        /// </summary>
        private static RatingState Successes(int count, DateTime at)
        {
            var state = new RatingState();
            for (int i = 0; i < count; i++) RatingPromptPolicy.RecordSuccess(state, at, false);
            return state;
        }

        [Fact]
        public void Rating_prompt_waits_for_every_gate()
        {
            // Both gates have to pass, counted from T0, where the successes were recorded: four
            // successes fail even at day 10, and five fail at day 2 but pass at day 3.
            Assert.False(RatingPromptPolicy.ShouldPrompt(Successes(4, T0), T0.AddDays(10)));
            Assert.False(RatingPromptPolicy.ShouldPrompt(Successes(5, T0), T0.AddDays(2)));
            Assert.True(RatingPromptPolicy.ShouldPrompt(Successes(5, T0), T0.AddDays(3)));

            // One more success, recorded with true at day 2, moves the earliest prompt from day 3
            // to day 5. The three-day wait is therefore expected to run from that success, not
            // from T0.
            var upgraded = Successes(5, T0);
            RatingPromptPolicy.RecordSuccess(upgraded, T0.AddDays(2), true);
            Assert.False(RatingPromptPolicy.ShouldPrompt(upgraded, T0.AddDays(4)));
            Assert.True(RatingPromptPolicy.ShouldPrompt(upgraded, T0.AddDays(5)));

            // After a prompt shown at day 3, new successes are needed again. With two more, the
            // prompt stays closed even at day 30. With a third, day 20 (17 days after the prompt)
            // is still too early, while day 30 (27 days after) passes.
            var prompted = Successes(5, T0);
            RatingPromptPolicy.RecordPromptShown(prompted, T0.AddDays(3));
            RatingPromptPolicy.RecordSuccess(prompted, T0.AddDays(4), false);
            RatingPromptPolicy.RecordSuccess(prompted, T0.AddDays(4), false);
            Assert.False(RatingPromptPolicy.ShouldPrompt(prompted, T0.AddDays(30)));
            RatingPromptPolicy.RecordSuccess(prompted, T0.AddDays(4), false);
            Assert.False(RatingPromptPolicy.ShouldPrompt(prompted, T0.AddDays(20)));
            Assert.True(RatingPromptPolicy.ShouldPrompt(prompted, T0.AddDays(30)));

            // Reaching MaxPrompts closes the prompt for good, even with 50 successes and 400 days
            // gone. A Declined status closes it too, though five successes and ten days would
            // otherwise pass.
            var capped = Successes(50, T0);
            capped.PromptCount = RatingPromptPolicy.MaxPrompts;
            Assert.False(RatingPromptPolicy.ShouldPrompt(capped, T0.AddDays(400)));
            var declined = Successes(5, T0);
            declined.Status = RatingStatus.Declined;
            Assert.False(RatingPromptPolicy.ShouldPrompt(declined, T0.AddDays(10)));
        }

        [Fact]
        public async Task Rating_send_answers_false_when_cancelled()
        {
            // The token is cancelled before the call, and SubmitAsync is expected to answer false
            // rather than throw.
            using var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            Assert.False(await RatingClient.SubmitAsync("example", Successes(5, T0), "1.0", "free", "en", cancelled.Token));
        }

        [Fact]
        public void RatingStore_round_trips_and_sets_a_corrupt_file_aside()
        {
            // A product name unique to this run gives the test an app-data folder that no other
            // run or installed product shares. The finally block deletes that folder, corrupt copy
            // included.
            string product = "GarveVel.Tests-" + Guid.NewGuid().ToString("N");
            try
            {
                var state = Successes(6, T0);
                state.Stars = 4;
                RatingStore.Save(product, state);
                var loaded = RatingStore.Load(product);
                Assert.Equal(6, loaded.SuccessCount);
                // The install id survives a save and a load along with the counts.
                Assert.Equal(state.InstallId, loaded.InstallId);

                string file = AppDataPaths.ProductFile(product, "rating.json");
                // Truncated JSON should not throw. Load is expected to start a fresh state (count
                // 0, new install id), remove rating.json and leave exactly one
                // rating.json.corrupt-* copy beside it.
                File.WriteAllText(file, "{ \"SuccessCount\": ");
                var fresh = RatingStore.Load(product);
                Assert.Equal(0, fresh.SuccessCount);
                Assert.NotEqual(state.InstallId, fresh.InstallId);
                Assert.False(File.Exists(file));
                Assert.Single(Directory.GetFiles(AppDataPaths.ProductFolder(product), "rating.json.corrupt-*"));
            }
            finally
            {
                Directory.Delete(AppDataPaths.ProductFolder(product), true);
            }
        }

        /// <summary>
        /// A minimal type with one property, giving JsonFileStore something to write and read back.
        /// </summary>
        private sealed class Settings
        {
            public string Name { get; set; }
        }

        [Fact]
        public void JsonFileStore_reports_missing_corrupt_and_loaded_and_AtomicFile_overwrites()
        {
            using var tmp = new TempFolder();
            string file = tmp.File("settings.json");
            // With no file present, TryLoad reports Missing rather than Corrupt.
            Assert.Equal(LoadResult.Missing, JsonFileStore.TryLoad(file, out Settings _, out _));

            // "null" is valid JSON but yields no object. Load is expected to treat it as corrupt:
            // it calls the fallback factory, passes a message to the error callback and removes
            // the file.
            File.WriteAllText(file, "null");
            string reported = null;
            Assert.Equal("fallback", JsonFileStore.Load(file, () => new Settings { Name = "fallback" }, e => reported = e).Name);
            Assert.NotNull(reported);
            Assert.False(File.Exists(file));

            // An unclosed array is reported as Corrupt by TryLoad, with no fallback involved.
            File.WriteAllText(file, "[1");
            Assert.Equal(LoadResult.Corrupt, JsonFileStore.TryLoad(file, out Settings _, out _));

            // AtomicFile writes over a file that Save has just created, and the following load
            // must see the second content. This shows that the atomic write replaces an existing
            // target.
            JsonFileStore.Save(file, new Settings { Name = "first" });
            AtomicFile.WriteAllText(file, "{\"Name\":\"second\"}");
            Assert.Equal(LoadResult.Loaded, JsonFileStore.TryLoad(file, out Settings loaded, out _));
            Assert.Equal("second", loaded.Name);
        }

        [Fact]
        public void WebsiteLinks_prefix_the_locale_and_escape_support_values()
        {
            // The expected URLs are built from BaseUrl, so only the path and the locale prefix are
            // under test, not the host.
            string b = WebsiteLinks.BaseUrl;
            // de-AT is expected to shorten to its language "de", and zh-CN to map to the script
            // form "zh-Hans". English (en-US) gets no prefix at all.
            Assert.Equal(b + "/de/docs/palette", WebsiteLinks.PageUrl("/docs/palette", new CultureInfo("de-AT")));
            Assert.Equal(b + "/zh-Hans/docs/palette", WebsiteLinks.PageUrl("/docs/palette", new CultureInfo("zh-CN")));
            Assert.Equal(b + "/docs/palette", WebsiteLinks.PageUrl("/docs/palette", new CultureInfo("en-US")));

            // The expected support URL has no locale prefix, which holds for an English UI
            // culture. The test therefore pins en-US and restores the caller's culture in finally,
            // so later tests are unaffected.
            var ui = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                // The values are escaped: the space in "1.2 beta" becomes %20, and the & in "a&b"
                // becomes %26, so it cannot start a new query parameter.
                Assert.Equal(b + "/support?product=palette&category=bug&version=1.2%20beta&os=a%26b",
                    WebsiteLinks.SupportUrl("palette", "1.2 beta", "a&b"));
            }
            finally
            {
                CultureInfo.CurrentUICulture = ui;
            }
        }

        [Fact]
        public void ProcessArgs_quotes_so_each_argument_comes_back_unchanged()
        {
            var info = new ProcessStartInfo("x");
            // The cases follow the Windows command-line parsing rules. "plain" stays bare. "a b"
            // is quoted for its space. In say "hi", each inner quote gets a backslash. C:\my dir\
            // is quoted with its trailing backslash doubled, so that the backslash does not escape
            // the closing quote. The empty string becomes "" so that it still counts as an
            // argument.
            foreach (var a in new[] { "plain", "a b", "say \"hi\"", @"C:\my dir\", "" }) ProcessArgs.Add(info, a);
            Assert.Equal(@"plain ""a b"" ""say \""hi\"""" ""C:\my dir\\"" """"", info.Arguments);
        }
    }
}
