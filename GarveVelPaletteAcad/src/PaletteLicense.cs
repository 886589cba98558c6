using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GarveVel.Core;
using GarveVel.Licensing;

namespace GarveVel.Palette.Acad
{
    /// <summary>
    /// The licence gate of the palette. A free symbol is always unlocked; any other only while the
    /// last licence check or activation reported Active or OfflineGrace.
    /// </summary>
    internal static class PaletteLicense
    {
        private static readonly LicensingService Service = new LicensingService(
            new ILicenseProvider[] { new StripeProvider(new HttpClient()) },
            LicenseCacheStore.ForProduct(PaletteApp.Product), "GarveVel Symbols", "palette");

        private static volatile bool _licensed;

        /// <summary>True while the last check or activation reported Active or OfflineGrace.</summary>
        public static bool Licensed => _licensed;

        public static bool IsUnlocked(string entitlement) => entitlement.Length == 0 || _licensed;

        /// <summary>Checks the licence in the background; called once when the plug-in starts.</summary>
        public static void StartCheck()
        {
            CheckAsync().Forget(e => System.Diagnostics.Trace.WriteLine("Licence check failed: " + e.Message));
        }

        private static async Task CheckAsync()
        {
            Remember(await Service.CheckAsync(CancellationToken.None).ConfigureAwait(false));
        }

        /// <summary>Activates a key for the licence dialog.</summary>
        public static async Task<LicenseCheckResult> ActivateAsync(string key)
        {
            LicenseCheckResult result = await Service.ActivateAsync(key, CancellationToken.None);
            Remember(result);
            return result;
        }

        private static void Remember(LicenseCheckResult result)
        {
            _licensed = result.Status == LicenseStatus.Active || result.Status == LicenseStatus.OfflineGrace;
        }
    }
}
