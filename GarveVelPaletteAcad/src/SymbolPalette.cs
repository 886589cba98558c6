using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GarveVel.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace GarveVel.Palette.Acad
{
    /// <summary>
    /// The symbol palette shown in AutoCAD's palette set: search, library, scale and language
    /// boxes over the list of symbols. Clicking an unlocked symbol places it; a locked one opens
    /// the licence dialog.
    /// </summary>
    internal sealed class SymbolPalette : UserControl
    {
        private readonly List<Pack> _packs;
        private readonly Action<string> _setTitle;
        private readonly SymbolList _recent = new SymbolList(AppDataPaths.ProductFile(PaletteApp.Product, "recent.txt"), 12);
        private readonly SymbolList _favorites = new SymbolList(AppDataPaths.ProductFile(PaletteApp.Product, "favorites.txt"), 200);
        private readonly TextBlock _searchLabel = new TextBlock();
        private readonly TextBox _search = new TextBox();
        private readonly TextBlock _libraryLabel = new TextBlock();
        private readonly ComboBox _library = new ComboBox();
        private readonly TextBlock _scaleLabel = new TextBlock();
        private readonly ComboBox _scale = new ComboBox { IsEditable = true };
        private readonly CheckBox _repeat = new CheckBox();
        private readonly CheckBox _ask = new CheckBox();
        private readonly TextBlock _languageLabel = new TextBlock();
        private readonly ComboBox _language = new ComboBox();
        private readonly TextBlock _languageNote = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 11 };
        private readonly Button _licenseButton = new Button { Margin = new Thickness(0, 6, 0, 0) };
        private readonly StackPanel _list = new StackPanel();
        private bool _relabeling;

        public SymbolPalette(IEnumerable<string> packRoots, Action<string> setTitle)
        {
            _packs = PackStore.Discover(packRoots);
            _setTitle = setTitle;

            var boxes = new StackPanel { Margin = new Thickness(6) };
            foreach (UIElement e in new UIElement[] { _searchLabel, _search, _libraryLabel, _library, _scaleLabel, _scale,
                                                      _repeat, _ask, _languageLabel, _language, _languageNote, _licenseButton })
            {
                boxes.Children.Add(e);
            }
            var layout = new DockPanel();
            DockPanel.SetDock(boxes, Dock.Top);
            layout.Children.Add(boxes);
            layout.Children.Add(new ScrollViewer { Content = _list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = layout;

            _search.TextChanged += (s, e) => ShowSymbols();
            _library.SelectionChanged += (s, e) => { if (!_relabeling) ShowSymbols(); };
            _language.SelectionChanged += (s, e) => { if (!_relabeling) ChangeLanguage(); };
            _licenseButton.Click += (s, e) => OpenLicense(LicensedPack());
            Relabel();
        }

        /// <summary>Puts every text of the palette in the current language.</summary>
        private void Relabel()
        {
            string locale = PaletteApp.Locale;
            _relabeling = true;
            _setTitle(Strings.Get("paletteTitle", locale));
            _searchLabel.Text = Strings.Get("search", locale);
            _libraryLabel.Text = Strings.Get("library", locale);
            Refill(_library, new[] { Strings.Get("allLibraries", locale) }.Concat(_packs.Select(p => p.Title(locale))), Math.Max(0, _library.SelectedIndex));
            _scaleLabel.Text = Strings.Get("scale", locale);
            _scale.ToolTip = Strings.Get("scaleHint", locale);
            // A scale typed into the box stays through the refill.
            string typedScale = _scale.Items.Count > 0 && _scale.SelectedIndex < 0 ? _scale.Text : null;
            Refill(_scale, new[] { Strings.Get("scaleAuto", locale) }.Concat(SymbolScale.Presets), Math.Max(0, _scale.SelectedIndex));
            if (typedScale != null) _scale.Text = typedScale;
            _repeat.Content = Strings.Get("repeat", locale);
            _ask.Content = Strings.Get("ask", locale);
            _languageLabel.Text = Strings.Get("language", locale);
            string choice = PaletteApp.LanguageChoice;
            Refill(_language, new[] { Strings.Get("languageAuto", locale) }.Concat(Locales.NativeNames),
                choice.Length == 0 ? 0 : Array.IndexOf(Locales.All, choice) + 1);
            _languageNote.Text = Strings.Get("languageRibbonNote", locale);
            _relabeling = false;
            ShowSymbols();
        }

        private static void Refill(ComboBox box, IEnumerable<string> items, int selected)
        {
            box.Items.Clear();
            foreach (string item in items) box.Items.Add(item);
            box.SelectedIndex = selected;
        }

        private void ChangeLanguage()
        {
            PaletteApp.LanguageChoice = _language.SelectedIndex <= 0 ? "" : Locales.All[_language.SelectedIndex - 1];
            // The boxes are refilled after this selection change has finished.
            Dispatcher.BeginInvoke(new Action(Relabel));
        }

        /// <summary>Lists the search results, or the recent, favourite and library symbols.</summary>
        private void ShowSymbols()
        {
            string locale = PaletteApp.Locale;
            _licenseButton.Content = Strings.Get(PaletteLicense.Licensed ? "licensed" : "licenseButton", locale);
            _list.Children.Clear();
            if (_packs.Count == 0)
            {
                _list.Children.Add(Note(Strings.Get("noPacks", locale)));
                return;
            }
            List<Pack> shown = _library.SelectedIndex > 0 ? new List<Pack> { _packs[_library.SelectedIndex - 1] } : _packs;
            if (_search.Text.Trim().Length > 0)
            {
                List<PackSymbol> found = SymbolSearch.Find(shown.SelectMany(p => p.Symbols), _search.Text, locale);
                if (found.Count == 0) _list.Children.Add(Note(Strings.Get("noResults", locale)));
                foreach (PackSymbol symbol in found) _list.Children.Add(SymbolItem(symbol, locale));
                return;
            }
            List<PackSymbol> all = _packs.SelectMany(p => p.Symbols).ToList();
            AddSection(Strings.Get("recent", locale), _recent.Resolve(all), locale);
            AddSection(Strings.Get("favorites", locale), _favorites.Resolve(all), locale);
            foreach (Pack pack in shown)
            {
                foreach (IGrouping<string, PackSymbol> group in pack.Symbols.GroupBy(s => s.Group))
                {
                    PackGroup named = pack.Groups.FirstOrDefault(g => g.Name == group.Key);
                    AddSection(named != null ? named.Display(locale) : group.Key, group.ToList(), locale);
                }
            }
        }

        private void AddSection(string heading, List<PackSymbol> symbols, string locale)
        {
            if (symbols.Count == 0) return;
            _list.Children.Add(new TextBlock { Text = heading, FontWeight = FontWeights.Bold, Margin = new Thickness(6, 8, 6, 2) });
            foreach (PackSymbol symbol in symbols) _list.Children.Add(SymbolItem(symbol, locale));
        }

        private static TextBlock Note(string text) => new TextBlock { Text = text, Margin = new Thickness(6), TextWrapping = TextWrapping.Wrap };

        private UIElement SymbolItem(PackSymbol symbol, string locale)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            string thumb = symbol.Thumb.Length > 0 ? Path.Combine(symbol.Owner.Folder, symbol.Thumb) : "";
            if (File.Exists(thumb))
            {
                row.Children.Add(new Image { Source = new BitmapImage(new Uri(thumb)), Width = 32, Height = 32, Margin = new Thickness(0, 0, 6, 0) });
            }
            row.Children.Add(new TextBlock { Text = symbol.Display(locale), VerticalAlignment = VerticalAlignment.Center });
            var item = new Button { Content = row, HorizontalContentAlignment = HorizontalAlignment.Left, Margin = new Thickness(6, 1, 6, 1) };
            if (!PaletteLicense.IsUnlocked(symbol.RequiredEntitlement))
            {
                item.ToolTip = Strings.Get("lockTip", locale);
                item.Opacity = 0.6;
            }
            item.Click += (s, e) => Pick(symbol);

            var favorite = new MenuItem { Header = Strings.Get("favorites", locale), IsCheckable = true, IsChecked = _favorites.Contains(symbol) };
            favorite.Click += (s, e) =>
            {
                _favorites.Toggle(symbol);
                ShowSymbols();
            };
            item.ContextMenu = new ContextMenu();
            item.ContextMenu.Items.Add(favorite);
            return item;
        }

        private void Pick(PackSymbol symbol)
        {
            if (!PaletteLicense.IsUnlocked(symbol.RequiredEntitlement))
            {
                OpenLicense(symbol.Owner);
                return;
            }
            _recent.Touch(symbol);
            Placement.Request(new PlacementRequest
            {
                Symbol = symbol,
                ScaleChoice = _scale.SelectedIndex == 0 ? SymbolScale.Auto : _scale.Text,
                Repeat = _repeat.IsChecked == true,
                AskAttributes = _ask.IsChecked == true,
            });
            ShowSymbols();
        }

        /// <summary>The pack the licence button speaks of: the chosen library, else the first that needs a licence.</summary>
        private Pack LicensedPack() =>
            _library.SelectedIndex > 0 ? _packs[_library.SelectedIndex - 1]
                : _packs.FirstOrDefault(p => p.Entitlement.Length > 0) ?? _packs.FirstOrDefault();

        private void OpenLicense(Pack pack)
        {
            if (pack == null) return;
            Application.ShowModalWindow(new LicenseDialog(pack, PaletteApp.Locale));
            ShowSymbols();
        }
    }
}
