using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GarveVel.Core
{
    /// <summary>
    /// Sends a star rating (and optional comment) to the website together with the
    /// product, install id, version, edition, locale and success count. No durable
    /// queue, so a failed send is simply lost.
    /// </summary>
    public static class RatingClient
    {
        /// <summary>
        /// One shared client is reused for every call. With the 10-second timeout, a slow site
        /// cannot hold the caller long.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>True when the page accepted the feedback.</summary>
        public static async Task<bool> SubmitAsync(string productSlug, RatingState state,
            string appVersion, string edition, string locale, CancellationToken cancellationToken = default)
        {
            // The anonymous type's property names become the JSON field names the website reads.
            var payload = new
            {
                product = productSlug,
                installId = state.InstallId,
                stars = state.Stars,
                comment = state.Comment,
                version = appVersion,
                edition,
                locale,
                successCount = state.SuccessCount,
            };

            try
            {
                // The body is sent to the site's rating endpoint as JSON.
                using var response = await Http.PostAsJsonAsync(WebsiteLinks.ApiUrl("rating"), payload, cancellationToken)
                    .ConfigureAwait(false);
                // Any non-2xx status counts as not accepted.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException
                                      || ex is OperationCanceledException)
            {
                // A timeout surfaces as TaskCanceledException. Network failures, timeouts and
                // cancellation all return false rather than throw.
                return false;
            }
        }
    }
}
