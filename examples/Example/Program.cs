using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using GarveVel.Core;
using GarveVel.Core.Viewer;
using GarveVel.Licensing;
using GarveVel.Palette;

// WebsiteLinks' own setting: every website call goes to the website stand-in on this machine.
[assembly: AssemblyMetadata("GarveVelWebsiteBaseUrl", "http://127.0.0.1:5080")]

namespace GarveVel.Example
{
    /// <summary>Usage: Example PACK_FOLDER SEARCH_TEXT LICENSE_KEY</summary>
    public static class Program
    {
        private const string Product = "GarveVelExample";

        public static void Main(string[] args)
        {
            string packFolder = args[0], query = args[1], key = args[2];

            var packs = PackStore.Discover(new[] { packFolder });
            Console.WriteLine("packs: " + string.Join(", ", packs.Select(p => $"{p.Id} {p.Version} ({p.Title("en")})")));
            foreach (var s in SymbolSearch.Find(packs.SelectMany(p => p.Symbols), query, "en"))
            {
                // The "auto" box in a drawing whose dimension scale is 50, in millimetres.
                double scale = SymbolScale.Resolve(SymbolScale.Auto, 50, false, s.Owner.ScaleMode, 1.0);
                string tag = TagNumbering.Next(TagNumbering.PrefixOf(s.Tag), new string[0], TagNumbering.FirstOf(s.Tag));
                Console.WriteLine($"symbol: {s.Display("en")} [{s.Block}] scale {scale} first tag {tag}");
            }

            var licensing = new LicensingService(new ILicenseProvider[] { new StripeProvider(new HttpClient()) },
                LicenseCacheStore.ForProduct(Product), "GarveVel Example", "example");
            Console.WriteLine("licence check: " + licensing.CheckAsync(CancellationToken.None).Result.Status);
            var activation = licensing.ActivateAsync(key, CancellationToken.None).Result;
            Console.WriteLine($"activation: {activation.Status} {activation.Issue} {activation.Message}");

            var rating = RatingStore.Load(Product);
            RatingPromptPolicy.RecordSuccess(rating, DateTime.UtcNow, false);
            Console.WriteLine("rating prompt due: " + RatingPromptPolicy.ShouldPrompt(rating, DateTime.UtcNow));
            RatingStore.Save(Product, rating);
            rating.Stars = 5;
            Console.WriteLine("rating accepted: " + RatingClient.SubmitAsync("example", rating, AppVersion.Current, "free", "en").Result);

            if (packs.Count > 0)
            {
                Console.WriteLine("viewer opened: " + DwgViewerLink.TryOpen(Path.Combine(packs[0].Folder, packs[0].Dwg)));
            }
        }
    }
}
