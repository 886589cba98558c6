/*
 * Keeps a product's RatingState as rating.json in that product's per-user folder. It returns a new
 * state when the file cannot be used.
 */
namespace GarveVel.Core
{
    // Lives in its own per-user folder, never the install folder.
    public static class RatingStore
    {
        private static string FilePath(string productName)
        {
            // The product name is used directly as the folder name under the shared per-user root.
            return AppDataPaths.ProductFile(productName, "rating.json");
        }

        public static RatingState Load(string productName)
        {
            // No error callback is passed. A corrupt file is moved aside without any report, and a
            // new state with a new InstallId takes its place.
            return JsonFileStore.Load(FilePath(productName), () => new RatingState());
        }

        public static void Save(string productName, RatingState state)
        {
            JsonFileStore.Save(FilePath(productName), state);
        }
    }
}
