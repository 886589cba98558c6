/*
 * Runs the licensing service against a local copy of the website's API and the DWG viewer link
 * against a local viewer program. The website refuses every call, so activating, checking and
 * deactivating all end in a refusal. The viewer is registered in the current user's registry and
 * writes the commands it receives to a log file, which the tests read back and compare.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GarveVel.Core.Viewer;
using GarveVel.Licensing;
using Microsoft.Win32;
using Xunit;
using Website = GarveVel.Stubs.Website.Program;

namespace GarveVel.Tests
{
    /// <summary>The jobs that cross a stand-in: the website's API and the DWG viewer.</summary>
    public class StandInTests
    {
        /// <summary>
        /// One local website per test, on a free loopback port, with a provider aimed at its /api
        /// path; disposing it closes the listener.
        /// </summary>
        private sealed class Site : IDisposable
        {
            private readonly HttpListener _listener;
            public readonly StripeProvider Provider;

            public Site()
            {
                string url = LicensingTests.UnusedLoopbackUrl();
                _listener = Website.Start(new Uri(url).Port);
                Provider = new StripeProvider(new HttpClient(), url + "/api");
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// Writes a licence cache for this provider, so that check and deactivate have a saved key
        /// and instance to send.
        /// </summary>
        private static LicenseCacheStore Cached(string folder, ILicenseProvider provider)
        {
            var store = new LicenseCacheStore(folder);
            store.Save(new LocalLicenseCache { ProviderId = provider.ProviderId, LicenseKey = "KEY-1", InstanceId = "i1" });
            return store;
        }

        [Fact]
        public async Task Activation_is_refused_and_nothing_is_cached()
        {
            using var site = new Site();
            using var tmp = new TempFolder();
            var result = await LicensingTests.Service(site.Provider, tmp.Path).ActivateAsync("KEY-1", CancellationToken.None);
            // A refusal from the site counts as an expired, rejected licence, and the site's
            // message is passed through.
            Assert.Equal((LicenseStatus.Expired, LicenseIssue.Rejected), (result.Status, result.Issue));
            Assert.Equal(Website.Refusal, result.Message);
            // Nothing is written to the cache after a refused activation.
            Assert.False(File.Exists(tmp.File("license.dat")));
        }

        [Fact]
        public async Task A_cached_licence_is_validated_and_refused()
        {
            using var site = new Site();
            using var tmp = new TempFolder();
            Cached(tmp.Path, site.Provider);
            var result = await LicensingTests.Service(site.Provider, tmp.Path).CheckAsync(CancellationToken.None);
            Assert.Equal((LicenseStatus.Expired, LicenseIssue.Rejected), (result.Status, result.Issue));
            Assert.Equal(Website.Refusal, result.Message);
        }

        [Fact]
        public async Task Deactivation_is_refused_and_the_cache_stays()
        {
            using var site = new Site();
            using var tmp = new TempFolder();
            var store = Cached(tmp.Path, site.Provider);
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => LicensingTests.Service(site.Provider, tmp.Path).DeactivateAsync(CancellationToken.None));
            Assert.Equal(Website.Refusal, ex.Message);
            // Deactivation throws, but the saved licence stays loadable.
            Assert.Equal(LicenseCacheState.Loaded, store.Load(out _));
        }

        /// <summary>
        /// Polls every 50 ms for up to 200 rounds, about 10 seconds, until the log has at least
        /// count lines. The viewer may write after the call returns. If the log still does not
        /// exist after that, the final read throws.
        /// </summary>
        private static string[] WaitForLines(string log, int count)
        {
            for (int i = 0; i < 200 && (!File.Exists(log) || File.ReadAllLines(log).Length < count); i++) Thread.Sleep(50);
            return File.ReadAllLines(log);
        }

        [Fact]
        public void The_viewer_opens_a_drawing_and_a_pair()
        {
            using var tmp = new TempFolder();
            string log = tmp.File("viewer.log");
            // Tells the viewer program where to log what it receives.
            Environment.SetEnvironmentVariable("DWGVIEWER_STANDIN_LOG", log);
            try
            {
                // Registers the viewer for the current user, then deletes the log so that only
                // later commands are counted.
                GarveVel.Stubs.DwgViewer.Program.Main(new[] { "--register" });
                File.Delete(log);

                Assert.True(DwgViewerLink.TryOpen(tmp.File("my plan.dwg"), layout: "Layout 1", handle: "2F"));
                // The path keeps its space and arrives as one argument, and the layout and handle
                // come as their own lines.
                Assert.Equal(new[] { "open " + tmp.File("my plan.dwg"), "--layout Layout 1", "--handle 2F" }, WaitForLines(log, 3));
                File.Delete(log);

                var pair = new PairViewRequest { FileA = "a.dwg", FileB = "b.dwg", Kind = "modified" };
                pair.Fields.Add(new PairFieldChange { Name = "TAG", Old = "-K1", New = "-K2" });
                Assert.True(DwgViewerLink.TryShowPair(pair));
                string shown = WaitForLines(log, 1).Single();
                // A pair is sent as a single JSON line with a, b and the changed fields.
                Assert.StartsWith("pair {\"a\":\"a.dwg\",\"b\":\"b.dwg\"", shown);
                Assert.Contains("{\"name\":\"TAG\",\"old\":\"-K1\",\"new\":\"-K2\"}", shown);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DWGVIEWER_STANDIN_LOG", null);
                // Removes the registration in any case, so other tests see no viewer.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\GarveVel\DwgViewer", false);
            }
            // With the registration gone, opening reports failure.
            Assert.False(DwgViewerLink.TryOpen(tmp.File("my plan.dwg")));
        }
    }
}
