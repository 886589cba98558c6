using System;
using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using GarveVel.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: ExtensionApplication(typeof(GarveVel.Palette.Acad.PaletteApp))]

namespace GarveVel.Palette.Acad
{
    /// <summary>
    /// The plug-in's start: AutoCAD calls Initialize when it loads the plug-in. It adds the ribbon
    /// tab, starts the licence check and holds the palette, the symbol source and the language.
    /// </summary>
    public sealed class PaletteApp : IExtensionApplication
    {
        /// <summary>The product folder name for per-user files.</summary>
        internal const string Product = "Palette";

        private static readonly string SettingsFile = AppDataPaths.ProductFile(Product, "settings.json");
        private static Settings _settings;
        private static PaletteSet _paletteSet;

        /// <summary>The palette's kept choices.</summary>
        private sealed class Settings
        {
            /// <summary>A code of Locales.All, or "" for Automatic.</summary>
            public string Language { get; set; } = "";
        }

        private static Settings Current => _settings ?? (_settings = JsonFileStore.Load(SettingsFile, () => new Settings()));

        /// <summary>The one source of pack blocks for the session.</summary>
        internal static SymbolSource Source { get; } = new SymbolSource();

        /// <summary>The chosen language, or the one of AutoCAD's culture when Automatic is chosen.</summary>
        internal static string Locale => Current.Language.Length > 0 ? Current.Language : Locales.FromCulture(CultureInfo.CurrentUICulture);

        /// <summary>The language choice: a code of Locales.All, or "" for Automatic. Setting it keeps it.</summary>
        internal static string LanguageChoice
        {
            get => Current.Language;
            set
            {
                Current.Language = value;
                JsonFileStore.Save(SettingsFile, Current);
            }
        }

        public void Initialize()
        {
            // The ribbon may not exist yet while AutoCAD starts; then it is tried again when idle.
            if (!RibbonEntry.TryAdd(Locale)) Application.Idle += AddRibbonWhenIdle;
            PaletteLicense.StartCheck();
        }

        public void Terminate()
        {
            Source.Dispose();
        }

        private static void AddRibbonWhenIdle(object sender, EventArgs e)
        {
            if (RibbonEntry.TryAdd(Locale)) Application.Idle -= AddRibbonWhenIdle;
        }

        [CommandMethod("CXSYMBOLS")]
        public static void ShowSymbols()
        {
            RunFromRibbon();
        }

        [CommandMethod("CXSYMPLACE")]
        public static void PlaceSymbol()
        {
            Placement.Run();
        }

        /// <summary>Shows the symbol palette, made on first use.</summary>
        internal static void RunFromRibbon()
        {
            if (_paletteSet == null)
            {
                _paletteSet = new PaletteSet(Strings.Get("paletteTitle", Locale), new Guid("6f1d3c52-8a4e-4d0b-9c1e-5b7a2e9d4f10"));
                _paletteSet.AddVisual(Strings.Get("paletteTitle", Locale),
                    new SymbolPalette(PackRoots(), title => _paletteSet.Name = title));
            }
            _paletteSet.Visible = true;
        }

        /// <summary>The per-user Packs folder, then the Packs folder beside the plug-in.</summary>
        private static string[] PackRoots() => new[]
        {
            Path.Combine(AppDataPaths.ProductFolder(Product), "Packs"),
            Path.Combine(Path.GetDirectoryName(typeof(PaletteApp).Assembly.Location) ?? "", "Packs"),
        };
    }
}
