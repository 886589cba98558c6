// Stand-in for AutoCAD's ribbon API (Autodesk.Windows), not AutoCAD itself: plain classes that
// hold what the plug-in puts on the ribbon.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public enum RibbonItemSize { Standard, Large }

    public static class ComponentManager
    {
        /// <summary>
        /// This is always set here, unlike AutoCAD, where it stays null until the ribbon has been
        /// created.
        /// </summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public sealed class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();
    }

    public sealed class RibbonTab
    {
        public string Title { get; set; }

        public string Id { get; set; }

        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    public sealed class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public sealed class RibbonPanelSource
    {
        public string Title { get; set; }

        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public class RibbonItem
    {
        public string Text { get; set; }

        public bool ShowText { get; set; }

        public bool ShowImage { get; set; }

        public RibbonItemSize Size { get; set; }

        public Orientation Orientation { get; set; }

        public object ToolTip { get; set; }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    public sealed class RibbonButton : RibbonItem
    {
        public ICommand CommandHandler { get; set; }
    }
}
