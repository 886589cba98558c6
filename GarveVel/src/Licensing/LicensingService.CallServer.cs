using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GarveVel.Licensing
{
    public partial class LicensingService
    {
        /// <summary>
        /// Runs one call to the licensing server. A failure to reach the server, a network error
        /// or a timeout, becomes <see cref="LicenseServerUnavailableException" /> with no status
        /// code and the failure as its inner exception; the provider's own unavailable exception
        /// passes through, and a cancellation by the caller propagates.
        /// </summary>
        private static async Task<T> CallServerAsync<T>(Func<Task<T>> call, CancellationToken cancellationToken)
        {
            try
            {
                return await call();
            }
            catch (LicenseServerUnavailableException)
            {
                throw;
            }
            catch (HttpRequestException ex)
            {
                throw new LicenseServerUnavailableException(null, ex);
            }
            // A timeout, as CheckCoreAsync treats it: the caller's token was not cancelled.
            catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                throw new LicenseServerUnavailableException(null, ex);
            }
        }
    }
}
