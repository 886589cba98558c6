using System;
using System.IO;

namespace GarveVel.Core
{
    /// <summary>
    /// All per-user app data that GarveVel products keep on disk lives under
    /// one parent folder, with one folder per product:
    ///
    ///     %LOCALAPPDATA%\GarveVel\&lt;product&gt;\
    ///
    /// The Local (not Roaming) application data folder is used, so this data
    /// stays on the machine.
    ///
    /// Each product keeps its content under its own subfolder, so two products
    /// can never collide on a file name.
    /// </summary>
    public static class AppDataPaths
    {
        /// <summary>The single parent folder for all GarveVel per-user data.</summary>
        public static string RootFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GarveVel");

        /// <summary>Absolute path of a product's own folder.</summary>
        public static string ProductFolder(string productFolderName) =>
            Path.Combine(RootFolder, productFolderName);

        /// <summary>Absolute path of one file inside a product's folder.</summary>
        public static string ProductFile(string productFolderName, string fileName) =>
            Path.Combine(ProductFolder(productFolderName), fileName);
    }
}
