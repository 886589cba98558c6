// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.ApplicationServices and its Core), not
// AutoCAD itself: one open drawing, its editor and window, system variables and modal windows.
// Nothing runs the strings sent to the command line, and nothing raises Idle.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Window = Autodesk.AutoCAD.Windows.Window;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Document
    {
        public Document(Database database)
        {
            Database = database;
        }

        public Database Database { get; }

        public Editor Editor { get; } = new Editor();

        public Window Window { get; } = new Window();

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
        }
    }

    public sealed class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; } = new Document(new Database(true, true));
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Dictionary<string, object> SystemVariables =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["DIMSCALE"] = 1.0 };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

#pragma warning disable CS0067 // The stand-in has no message loop, so nothing raises it.
        public static event EventHandler Idle;
#pragma warning restore CS0067

        public static object GetSystemVariable(string name) => SystemVariables[name];

        public static bool? ShowModalWindow(System.Windows.Window window) => window.ShowDialog();
    }
}
