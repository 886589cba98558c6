/*
 * Checks the licensing chain without a real licence server: StripeProvider is fed canned HTTP
 * answers through FixedAnswer, and LicensingService is pointed at a loopback port where nothing
 * listens. The asserts pin how each answer is classed: either a refusal carrying the server's
 * error text, or a LicenseServerUnavailableException. They also pin what a check reports for a
 * missing, unreadable, unknown-provider or unverifiable cache. Cache tests read license.dat and
 * the older license.json in a TempFolder directly, covering migration, clearing and deactivation
 * without a key. The token cases give TokenVerifier hand-built payloads that must all be rejected.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarveVel.Annotations;
using GarveVel.Core;
using GarveVel.Licensing;
using Xunit;

// Mono makes the user's data protection key on its first use; two tests making it at once can
// leave a saved cache unreadable, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarveVel.Tests
{
    public class LicensingTests
    {
        /// <summary>Answers every request with one status and body, counting the requests.</summary>
        private sealed class FixedAnswer : HttpMessageHandler
        {
            private readonly HttpStatusCode _status;
            private readonly string _body;
            /// <summary>
            /// Counts the requests that reached the handler, so a test can prove that no request
            /// went out.
            /// </summary>
            public int Calls;

            public FixedAnswer(HttpStatusCode status, string body)
            {
                _status = status;
                _body = body;
            }

            /// <summary>
            /// Ignores the request and the token. Each call gets a new response with the same
            /// status and the same UTF-8 JSON body, so repeated calls see identical answers.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Calls++;
                return Task.FromResult(new HttpResponseMessage(_status) { Content = new StringContent(_body, Encoding.UTF8, "application/json") });
            }
        }

        /// <summary>
        /// The base URL is never resolved, because FixedAnswer answers every request before
        /// anything reaches the network.
        /// </summary>
        private static StripeProvider Provider(HttpStatusCode status, string body) =>
            new StripeProvider(new HttpClient(new FixedAnswer(status, body)), "http://licensing.test");

        /// <summary>
        /// Activates with fixed placeholder arguments, so that the answer's status and body are the
        /// only things that vary between cases.
        /// </summary>
        private static Task<ProviderActivationResult> Activate(StripeProvider p) =>
            p.ActivateAsync("KEY", "pc", "fp", "nonce", null, CancellationToken.None);

        [Fact]
        public async Task StripeProvider_classes_answers()
        {
            // 503, 408 and 429 are each expected to be classed as an unavailable server rather
            // than a refusal, and the exception keeps the exact status it got.
            foreach (var status in new[] { HttpStatusCode.ServiceUnavailable, HttpStatusCode.RequestTimeout, (HttpStatusCode)429 })
            {
                var ex = await Assert.ThrowsAsync<LicenseServerUnavailableException>(() => Activate(Provider(status, "{}")));
                Assert.Equal(status, ex.StatusCode);
            }

            // A 400 with a JSON body is a refusal: the result is not a success, and its error text
            // is the body's "error" field, word for word.
            var refused = await Activate(Provider(HttpStatusCode.BadRequest, "{\"activated\":false,\"error\":\"unknown key\"}"));
            Assert.False(refused.Succeeded);
            Assert.Equal("unknown key", refused.Error);

            // A 200 whose body is not JSON ("<html>") or parses to null is expected to count as
            // the server being unavailable, not as a refusal.
            foreach (var body in new[] { "<html>", "null" })
            {
                await Assert.ThrowsAsync<LicenseServerUnavailableException>(() => Activate(Provider(HttpStatusCode.OK, body)));
            }

            // An activation the server reports as done, but without a token, must still fail, and
            // it carries the shared activation-failed message.
            var noToken = await Activate(Provider(HttpStatusCode.OK, "{\"activated\":true}"));
            Assert.False(noToken.Succeeded);
            Assert.Equal(SharedStrings.LicenseActivationFailed, noToken.Error);
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free loopback port. The listener is stopped at
        /// once, so connections to the returned URL find nothing listening.
        /// </summary>
        internal static string UnusedLoopbackUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// Builds a service with only the given provider and a cache store in the given folder. The
        /// two names are passed through as they stand.
        /// </summary>
        internal static LicensingService Service(ILicenseProvider provider, string folder) =>
            new LicensingService(new[] { provider }, new LicenseCacheStore(folder), "GarveVel Tests", "garvevel-tests");

        [Fact]
        public async Task Activate_without_a_server_is_unavailable_with_no_status()
        {
            using var tmp = new TempFolder();
            var service = Service(new StripeProvider(new HttpClient(), UnusedLoopbackUrl()), tmp.Path);
            // With nothing listening, the connection failure is expected to surface as the
            // unavailable exception. It has no status code, an HttpRequestException inside and the
            // shared unreachable message, and no license.dat is written.
            var ex = await Assert.ThrowsAsync<LicenseServerUnavailableException>(() => service.ActivateAsync("KEY", CancellationToken.None));
            Assert.Null(ex.StatusCode);
            Assert.IsAssignableFrom<HttpRequestException>(ex.InnerException);
            Assert.Equal(SharedStrings.LicenseServerUnreachable, ex.Message);
            Assert.False(File.Exists(tmp.File("license.dat")));
        }

        [Fact]
        public async Task Check_covers_free_unreadable_unknown_provider_and_offline()
        {
            using var tmp = new TempFolder();
            var provider = new StripeProvider(new HttpClient(), UnusedLoopbackUrl());
            var service = Service(provider, tmp.Path);
            // An empty folder means no cache, and the check reports Free without needing the
            // server.
            Assert.Equal(LicenseStatus.Free, (await service.CheckAsync(CancellationToken.None)).Status);

            // Three bytes that are not a saved cache give Expired with CannotVerify and the
            // unreadable-cache message; the service does not throw.
            File.WriteAllBytes(tmp.File("license.dat"), new byte[] { 1, 2, 3 });
            var unreadable = await service.CheckAsync(CancellationToken.None);
            Assert.Equal((LicenseStatus.Expired, LicenseIssue.CannotVerify), (unreadable.Status, unreadable.Issue));
            Assert.Equal(SharedStrings.LicenseCacheUnreadable, unreadable.Message);

            var store = new LicenseCacheStore(tmp.Path);
            // A cache naming a provider id the service was not given also ends as Expired with
            // CannotVerify.
            store.Save(new LocalLicenseCache { ProviderId = "retired", LicenseKey = "KEY" });
            var unknown = await service.CheckAsync(CancellationToken.None);
            Assert.Equal((LicenseStatus.Expired, LicenseIssue.CannotVerify), (unknown.Status, unknown.Issue));

            // With the right provider but a token that cannot be checked and no server, the result
            // is Expired with CannotVerify and the verification-failed message.
            // ProModuleKey.Current stays null, so nothing counts as unlocked.
            store.Save(new LocalLicenseCache { ProviderId = provider.ProviderId, LicenseKey = "KEY", Token = "no.token" });
            var offline = await service.CheckAsync(CancellationToken.None);
            Assert.Equal((LicenseStatus.Expired, LicenseIssue.CannotVerify), (offline.Status, offline.Issue));
            Assert.Equal(SharedStrings.LicenseVerificationFailed, offline.Message);
            Assert.Null(ProModuleKey.Current);
        }

        [Fact]
        public async Task Deactivate_without_a_cache_clears_without_calling_the_provider()
        {
            using var tmp = new TempFolder();
            // This handler would answer a deactivation, but the asserts expect it never to be
            // called.
            var handler = new FixedAnswer(HttpStatusCode.OK, "{\"deactivated\":false}");
            var service = Service(new StripeProvider(new HttpClient(handler), "http://licensing.test"), tmp.Path);
            // A legacy file with an empty key counts as no licence. Deactivation is expected to
            // make no request and still leave the folder empty, so the legacy file goes too.
            File.WriteAllText(tmp.File("license.json"), "{\"LicenseKey\":\"\"}");
            await service.DeactivateAsync(CancellationToken.None);
            Assert.Equal(0, handler.Calls);
            Assert.Empty(Directory.GetFiles(tmp.Path));
        }

        [Fact]
        public void CacheStore_saves_migrates_legacy_and_clears()
        {
            using var tmp = new TempFolder();
            var store = new LicenseCacheStore(tmp.Path);
            // An empty folder loads as Missing, and the out value is not used.
            Assert.Equal(LicenseCacheState.Missing, store.Load(out _));

            // A plain legacy license.json loads as Loaded and is migrated in the same call: the
            // JSON file is deleted and license.dat is written. The key no longer appears in that
            // file as plain text.
            File.WriteAllText(tmp.File("license.json"), "{\"ProviderId\":\"p\",\"LicenseKey\":\"LEGACY\"}");
            Assert.Equal(LicenseCacheState.Loaded, store.Load(out LocalLicenseCache legacy));
            Assert.Equal("LEGACY", legacy.LicenseKey);
            Assert.False(File.Exists(tmp.File("license.json")));
            Assert.True(File.Exists(tmp.File("license.dat")));
            Assert.DoesNotContain("LEGACY", File.ReadAllText(tmp.File("license.dat")));

            // A saved cache reads back with its key and its UTC date intact; day 2 stays day 2.
            store.Save(new LocalLicenseCache { LicenseKey = "NEW", LastSeenAtUtc = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc) });
            Assert.Equal(LicenseCacheState.Loaded, store.Load(out LocalLicenseCache saved));
            Assert.Equal(("NEW", 2), (saved.LicenseKey, saved.LastSeenAtUtc.Day));

            // Clear removes license.dat and also a stray license.json, leaving no file behind.
            File.WriteAllText(tmp.File("license.json"), "{}");
            store.Clear();
            Assert.Empty(Directory.GetFiles(tmp.Path));
        }

        /// <summary>
        /// Encodes JSON as base64url without padding, as in JSON Web Tokens: + becomes -, / becomes
        /// _, and trailing = is dropped. For example, "{}" encodes to "e30=" and becomes "e30".
        /// </summary>
        private static string B64(string json) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        [Fact]
        public void TokenVerifier_rejects_malformed_and_untrusted_tokens()
        {
            var keys = PublicKeyRegistry.GetPublicKeys();
            // Three dot-separated parts, where the later cases use two, are rejected.
            Assert.Null(TokenVerifier.VerifyToken("a.b.c", keys));
            // A first part that is not base64url is rejected before any key is looked at.
            Assert.Null(TokenVerifier.VerifyToken("!!!.sig", keys));
            // A payload with version 2 is rejected even though it decodes and names a key id.
            Assert.Null(TokenVerifier.VerifyToken(B64("{\"v\":2,\"kid\":\"k\"}") + ".c2ln", keys));
            // Version 1 with a fresh GUID as the key id cannot match any registered key, so the
            // token fails whatever its signature.
            Assert.Null(TokenVerifier.VerifyToken(B64("{\"v\":1,\"kid\":\"untrusted-" + Guid.NewGuid() + "\"}") + ".c2ln", keys));
        }
    }
}
