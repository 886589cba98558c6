// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Windows), not AutoCAD itself: the document
// window and the palette set, plain members only.
using System;
using System.Windows.Media;

namespace Autodesk.AutoCAD.Windows
{
    public sealed class Window
    {
        public void Focus()
        {
        }
    }

    public sealed class PaletteSet
    {
        public PaletteSet(string name, Guid id)
        {
            Name = name;
        }

        public string Name { get; set; }

        public bool Visible { get; set; }

        public void AddVisual(string name, Visual control)
        {
        }
    }
}
