using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using GarveVel.Annotations;
using GarveVel.Core;
using GarveVel.Text;

namespace GarveVel.Licensing
{
    /// <summary>
    /// Orchestrates online license activation, online validation, and
    /// grace-period offline acceptance on top of a provider chain and a
    /// local encrypted cache.
    /// </summary>
    public partial class LicensingService
    {
        /// <summary>Maximum time an unreachable server still grants access.</summary>
        private static readonly TimeSpan OfflineGracePeriod = TimeSpan.FromDays(14);

        /// <summary>
        /// How far the observed UTC clock may fall behind the latest timestamp
        /// previously recorded for this machine before access is refused, so
        /// ordinary clock adjustments and NTP step corrections are not
        /// mistaken for tampering.
        /// </summary>
        private static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromHours(1);

        /// <summary>
        /// Tried in order; index 0 is the primary provider used for every new activation, while
        /// later entries only serve caches whose ProviderId names them.
        /// </summary>
        private readonly IReadOnlyList<ILicenseProvider> providers;
        private readonly LicenseCacheStore cacheStore;
        private readonly string productName;
        private readonly string productSlug;
        private readonly Func<DateTime> utcNow;
        private readonly IReadOnlyDictionary<string, byte[]> signingKeys;
        private readonly IOptionalTimestamp highWater;
        private readonly ProModuleRef? proModule;
        /// <summary>
        /// Set only by a successful online or offline check in the current CheckAsync call, so
        /// CheckAsync can publish the matching Pro key afterwards.
        /// </summary>
        private LicenseToken? verifiedToken;
        /// <summary>
        /// Initializes a LicensingService with explicitly supplied verification keys and high-water store.
        /// </summary>
        /// <param name="providers">Ordered list of license providers; must contain at least one provider.</param>
        /// <param name="cacheStore">Store used to persist and load the local license cache.</param>
        /// <param name="productName">Product name shown in license messages.</param>
        /// <param name="productSlug">Slug identifying the product for token verification.</param>
        /// <param name="utcNow">Optional clock delegate used to obtain the current UTC time; defaults to <see cref="P:System.DateTime.UtcNow" />.</param>
        /// <param name="signingKeys">Optional mapping of key identifiers to signing key bytes used to verify license tokens; when null a default set is used.</param>
        /// <param name="highWater">Optional high‑water store that records the latest observed UTC time; when null an <see cref="T:GarveVel.Annotations.RegistryLastSeenStore" /> is created.</param>
        /// <param name="proModule">Optional Pro module reference passed to the providers.</param>
        /// <exception cref="T:System.ArgumentException">Thrown when <paramref name="providers" /> contains no entries.</exception>
        internal LicensingService(IReadOnlyList<ILicenseProvider> providers, LicenseCacheStore cacheStore, string productName, string productSlug, Func<DateTime>? utcNow = null, IReadOnlyDictionary<string, byte[]>? signingKeys = null, IOptionalTimestamp? highWater = null, ProModuleRef? proModule = null)
        {
            // A chain with no entries would make PrimaryProvider throw on first use, so it is
            // refused up front.
            if (providers.Count == 0)
            {
                throw new ArgumentException(StringTable.GetText5(), StringTable.GetText6());
            }

            this.providers = providers;
            this.cacheStore = cacheStore;
            this.productName = productName;
            this.productSlug = productSlug;
            // An injected clock lets grace-period and rollback checks be driven by fixed times.
            this.utcNow = utcNow ?? (() => DateTime.UtcNow);
            this.signingKeys = signingKeys ?? PublicKeyRegistry.GetPublicKeys();
            // The high-water mark is keyed by product slug, so separate products on one machine
            // keep separate rollback records.
            this.highWater = highWater ?? new RegistryLastSeenStore(productSlug);
            this.proModule = proModule;
        }

        /// <summary>Creates a <see cref="T:GarveVel.Licensing.LicensingService" />.</summary>
        /// <param name="providers">The provider chain, tried in order until one produces a valid result.</param>
        /// <param name="cacheStore">Cache the service persists accepted activations to and reads back from.</param>
        /// <param name="productName">Marketed name of the product, shown in license messages.</param>
        /// <param name="productSlug">Machine name of the product, embedded in signed tokens.</param>
        public LicensingService(IReadOnlyList<ILicenseProvider> providers, LicenseCacheStore cacheStore, string productName, string productSlug)
            : this(providers, cacheStore, productName, productSlug, null, null, null, null)
        {
        }

        /// <summary>
        /// Same as the four-argument constructor, but passes a Pro module reference through to the
        /// providers on activate and validate.
        /// </summary>
        public LicensingService(IReadOnlyList<ILicenseProvider> providers, LicenseCacheStore cacheStore, string productName, string productSlug, ProModuleRef? proModule)
            : this(providers, cacheStore, productName, productSlug, null, null, null, proModule)
        {
        }

        /// <summary>
        /// The primary remote provider — the one activations and Pro data are
        /// routed through. Cached credentials self-route via their stored
        /// <c>ProviderId</c>, so fallback providers serve existing licenses
        /// transparently.
        /// </summary>
        public ILicenseProvider PrimaryProvider => this.providers[0];

        /// <summary>
        /// New activations always go to the primary provider; the cache records its ProviderId so
        /// later checks route back to it.
        /// </summary>
        public async Task<LicenseCheckResult> ActivateAsync(string licenseKey, CancellationToken cancellationToken)
        {
            ILicenseProvider primaryProvider = this.PrimaryProvider;
            // A fresh nonce per request lets VerifyToken reject a token replayed from an earlier
            // response.
            string nonce = LicensingService.NewNonce();
            string fingerprint = MachineFingerprint.Compute();
            ProviderActivationResult activation = await LicensingService.CallServerAsync<ProviderActivationResult>(delegate
            {
                return primaryProvider.ActivateAsync(licenseKey, Environment.MachineName, fingerprint, nonce, this.proModule, cancellationToken);
            }, cancellationToken);
            if (!activation.Succeeded)
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Expired,
                    Issue = LicenseIssue.Rejected,
                    Message = activation.Error ?? SharedStrings.LicenseActivationFailed
                };
            }

            // Server success alone is not trusted: the returned token must also carry a valid
            // signature, this product, this machine's fingerprint and this request's nonce.
            LicenseToken? token = this.VerifyToken(activation.Token, fingerprint, nonce);
            if (token == null)
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Expired,
                    Issue = LicenseIssue.CannotVerify,
                    Message = SharedStrings.LicenseVerificationFailed
                };
            }
            // One timestamp feeds both the cache and the high-water mark so the two never disagree
            // about when the license was last seen.
            DateTime dateTime = this.utcNow();
            this.cacheStore.Save(new LocalLicenseCache
            {
                ProviderId = primaryProvider.ProviderId,
                LicenseKey = licenseKey,
                InstanceId = token.GetInstanceId(),
                Token = activation.Token,
                LastSeenAtUtc = dateTime
            });
            this.highWater.SetTimestamp(dateTime);
            // The Pro key is published only after the token has verified and the cache has been
            // written.
            ProModuleKey.SetCurrent(token.PublicKey);
            return new LicenseCheckResult
            {
                Status = LicenseStatus.Active,
                ExpiresAtUtc = token.GetExpiresAtUtc()
            };
        }

        public async Task<LicenseCheckResult> CheckAsync(CancellationToken cancellationToken)
        {
            // Cleared first so a token from an earlier call cannot authorize Pro when this check
            // fails.
            this.verifiedToken = null;
            LicenseCheckResult licenseCheckResult = await this.CheckCoreAsync(cancellationToken);
            // Both Active and OfflineGrace count as licensed; every other status revokes the Pro
            // key.
            if (licenseCheckResult.Status is LicenseStatus.Active or LicenseStatus.OfflineGrace)
            {
                ProModuleKey.SetCurrent(this.verifiedToken?.PublicKey);
            }
            else
            {
                ProModuleKey.SetCurrent(null);
            }
            return licenseCheckResult;
        }

        private async Task<LicenseCheckResult> CheckCoreAsync(CancellationToken cancellationToken)
        {
            // A cache that exists but cannot be read yields Expired, not Free, so damaging the
            // file cannot downgrade a licensed install silently.
            if (this.cacheStore.Load(out LocalLicenseCache? cache) == LicenseCacheState.Unreadable)
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Expired,
                    Issue = LicenseIssue.CannotVerify,
                    Message = SharedStrings.LicenseCacheUnreadable
                };
            }
            // No cache, or a cache without a key, means the product was never activated and runs
            // in the free tier.
            if (cache == null || string.IsNullOrEmpty(cache.LicenseKey))
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Free
                };
            }
            // A cache whose ProviderId matches no configured provider cannot be validated, and it
            // is not sent to another provider.
            ILicenseProvider? licenseProvider = this.FindProvider(cache.ProviderId);
            if (licenseProvider == null)
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Expired,
                    Issue = LicenseIssue.CannotVerify,
                    Message = SharedStrings.Format(SharedStrings.LicenseProviderUnavailableFormat, new object[3]
                    {
                        cache.ProviderId,
                        productName,
                        PrimaryProvider.DisplayName
                    })
                };
            }
            try
            {
                string nonce = LicensingService.NewNonce();
                string fingerprint = MachineFingerprint.Compute();
                ProviderValidationResult validation = await licenseProvider.ValidateAsync(cache.LicenseKey, cache.InstanceId, fingerprint, nonce, this.proModule, cancellationToken);
                if (!validation.IsValid)
                {
                    return new LicenseCheckResult
                    {
                        Status = LicenseStatus.Expired,
                        Issue = LicenseIssue.Rejected,
                        Message = validation.Error ?? SharedStrings.LicenseNoLongerValid
                    };
                }
                LicenseToken? token = VerifyToken(validation.Token, fingerprint, nonce);
                if (token == null)
                {
                    return new LicenseCheckResult
                    {
                        Status = LicenseStatus.Expired,
                        Issue = LicenseIssue.CannotVerify,
                        Message = SharedStrings.LicenseVerificationFailed
                    };
                }
                // The token and LastSeenAtUtc are only refreshed after the new token verifies; a
                // rejected response leaves the cache as it was.
                DateTime dateTime = utcNow();
                cache.Token = validation.Token;
                cache.LastSeenAtUtc = dateTime;
                // The save is best effort: a failed write does not undo a successful online
                // validation.
                TrySaveCache(cache);
                highWater.SetTimestamp(dateTime);
                verifiedToken = token;
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Active,
                    ExpiresAtUtc = token.GetExpiresAtUtc()
                };
            }
            catch (HttpRequestException)
            {
                // Network failure falls back to the cached token rather than rejecting the license
                // outright.
                return CheckOffline(cache);
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                return CheckOffline(cache);
            }
        }

        /// <summary>
        /// Accepts the cached token while the server is unreachable, as long as the
        /// clock was not rolled back, the license has not expired and the offline
        /// grace period has not elapsed.
        /// </summary>
        private LicenseCheckResult CheckOffline(LocalLicenseCache cache)
        {
            // The nonce is skipped because the cached token answered an earlier request, but the
            // fingerprint still ties it to this machine.
            LicenseToken? token = this.VerifyToken(cache.Token, MachineFingerprint.Compute(), null);
            if (token == null)
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Expired,
                    Issue = LicenseIssue.CannotVerify,
                    Message = SharedStrings.LicenseVerificationFailed
                };
            }
            DateTime now = this.utcNow();
            DateTime? recorded = this.highWater.GetTimestamp();
            // Combines three independent sources, so rolling the clock back requires erasing all
            // of them; a missing high-water mark uses MinValue and drops out.
            DateTime latestSeen = Latest(cache.LastSeenAtUtc, token.GetIssuedAtUtc(), recorded ?? DateTime.MinValue);
            // Example: if the latest seen time is 10:00, any time before 09:00 is refused, while
            // 09:30 passes as ordinary drift.
            if (now < latestSeen - ClockRollbackTolerance)
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Expired,
                    Issue = LicenseIssue.CannotVerify,
                    Message = SharedStrings.LicenseClockChanged
                };
            }
            if (now > token.GetExpiresAtUtc())
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Expired,
                    Issue = LicenseIssue.SubscriptionEnded,
                    Message = SharedStrings.LicenseExpiredOffline,
                    ExpiresAtUtc = token.GetExpiresAtUtc()
                };
            }
            // Grace runs from the token's issue time, not from the last offline check, so repeated
            // offline checks cannot extend it; 14 days after issue, access stops.
            if (now - token.GetIssuedAtUtc() > OfflineGracePeriod)
            {
                return new LicenseCheckResult
                {
                    Status = LicenseStatus.Expired,
                    Issue = LicenseIssue.OfflineGraceElapsed,
                    Message = SharedStrings.LicenseOfflineGraceElapsed
                };
            }
            // LastSeenAtUtc only moves forward, so a slightly earlier clock within tolerance
            // cannot lower the recorded mark.
            if (now > cache.LastSeenAtUtc)
            {
                cache.LastSeenAtUtc = now;
                this.TrySaveCache(cache);
            }
            this.highWater.SetTimestamp(now);
            this.verifiedToken = token;
            // The reported grace end is whichever comes first, the grace limit or the license
            // expiry.
            DateTime graceEndsAtUtc = token.GetIssuedAtUtc() + OfflineGracePeriod;
            return new LicenseCheckResult
            {
                Status = LicenseStatus.OfflineGrace,
                ExpiresAtUtc = token.GetExpiresAtUtc(),
                GraceEndsAtUtc = graceEndsAtUtc < token.GetExpiresAtUtc() ? graceEndsAtUtc : token.GetExpiresAtUtc()
            };
        }

        /// <summary>
        /// A missing or empty cache is just cleared; otherwise the server must accept the
        /// deactivation before local state is removed.
        /// </summary>
        public async Task DeactivateAsync(CancellationToken cancellationToken)
        {
            this.cacheStore.Load(out LocalLicenseCache? localLicenseCache);
            if (localLicenseCache == null || string.IsNullOrEmpty(localLicenseCache.LicenseKey))
            {
                this.cacheStore.Clear();
                return;
            }
            // Throws instead of clearing locally, so the server-side activation is not left
            // orphaned without a matching local record.
            ILicenseProvider licenseProvider = this.FindProvider(localLicenseCache.ProviderId) ?? throw new InvalidOperationException(SharedStrings.Format(SharedStrings.LicenseDeactivateProviderUnavailableFormat, new object[2] { localLicenseCache.ProviderId, productName }));
            await LicensingService.CallServerAsync<bool>(async delegate
            {
                await licenseProvider.DeactivateAsync(localLicenseCache.LicenseKey, localLicenseCache.InstanceId, cancellationToken);
                return true;
            }, cancellationToken);
            // Reached only when the server call did not throw; any failure leaves the cache and
            // the Pro key in place.
            this.cacheStore.Clear();
            ProModuleKey.SetCurrent(null);
        }

        /// <summary>
        /// Verifies a signed license token against the signing keys, the product slug, the given fingerprint and the optional nonce.
        /// </summary>
        /// <param name="token">The serialized license token to verify.</param>
        /// <param name="fingerprint">The device-binding fingerprint the token must carry.</param>
        /// <param name="nonce">The nonce the token must carry, or <c>null</c> to skip nonce verification.</param>
        /// <returns>The verified token, or <c>null</c> if signature, product, fingerprint, or nonce checks fail.</returns>
        private LicenseToken? VerifyToken(string token, string fingerprint, string? nonce)
        {
            LicenseToken? licenseToken = TokenVerifier.VerifyToken(token, signingKeys);
            if (licenseToken == null)
            {
                return null;
            }
            // The product is compared case-insensitively, but the fingerprint and nonce below must
            // match exactly.
            if (!string.Equals(licenseToken.GetProduct(), productSlug, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            if (!string.Equals(licenseToken.GetFingerprint(), fingerprint, StringComparison.Ordinal))
            {
                return null;
            }
            if (nonce != null && !string.Equals(licenseToken.GetNonce(), nonce, StringComparison.Ordinal))
            {
                return null;
            }
            return licenseToken;
        }

        /// <summary>
        /// Creates a random nonce for a server request.
        /// </summary>
        /// <returns>A random hex string.</returns>
        private static string NewNonce()
        {
            return RandomHex();
        }

        /// <summary>
        /// Generates 16 cryptographically random bytes encoded as a hex string.
        /// </summary>
        /// <returns>The random bytes as a hex string.</returns>
        private static string RandomHex()
        {
            // 16 bytes encode to a 32-character hex nonce.
            byte[] array = new byte[16];
            using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
            {
                randomNumberGenerator.GetBytes(array);
            }
            return MachineFingerprint.ToHex(array);
        }

        /// <summary>
        /// Returns the latest of the three timestamps.
        /// </summary>
        /// <param name="first">The first timestamp to consider.</param>
        /// <param name="second">The second timestamp to consider.</param>
        /// <param name="third">The third timestamp to consider.</param>
        /// <returns>The latest of <paramref name="first" />, <paramref name="second" /> and <paramref name="third" />.</returns>
        private static DateTime Latest(DateTime first, DateTime second, DateTime third)
        {
            // Ties resolve to the later argument; the returned value is the same either way.
            if (!(first > second))
            {
                if (!(second > third))
                {
                    return third;
                }
                return second;
            }
            if (!(first > third))
            {
                return third;
            }
            return first;
        }

        private ILicenseProvider? FindProvider(string providerId)
        {
            foreach (ILicenseProvider licenseProvider in providers)
            {
                // Uses ordinal, case-sensitive equality, so ProviderId casing must match exactly.
                if (licenseProvider.ProviderId == providerId)
                {
                    return licenseProvider;
                }
            }
            return null;
        }

        private void TrySaveCache(LocalLicenseCache cache)
        {
            try
            {
                // Only I/O, access and cryptographic failures are swallowed; any other exception
                // still propagates.
                cacheStore.Save(cache);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is CryptographicException)
            {
                // Persisting the cache is best effort; the check result stands.
            }
        }
    }
}
