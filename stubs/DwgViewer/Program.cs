// Stand-in for the DWG viewer program that DwgViewerLink starts. It shows no drawing: it prints
// what it was asked to show. "--register" does what the viewer's installer does, writing this
// program's path as ExePath under HKEY_CURRENT_USER\Software\GarveVel\DwgViewer. When the
// environment variable DWGVIEWER_STANDIN_LOG names a file, the printed lines are appended to it too.
using System;
using System.IO;
using Microsoft.Win32;

namespace GarveVel.Stubs.DwgViewer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "--register")
            {
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\GarveVel\DwgViewer"))
                {
                    key.SetValue("ExePath", typeof(Program).Assembly.Location);
                }
                Print("registered " + typeof(Program).Assembly.Location);
            }
            else if (args.Length == 2 && args[0] == "--pair-json")
            {
                Print("pair " + File.ReadAllText(args[1]));
            }
            else if (args.Length > 0)
            {
                Print("open " + args[0]);
                for (int i = 1; i + 1 < args.Length; i += 2) Print(args[i] + " " + args[i + 1]);
            }
        }

        private static void Print(string line)
        {
            Console.WriteLine("DwgViewer stand-in: " + line);
            string log = Environment.GetEnvironmentVariable("DWGVIEWER_STANDIN_LOG");
            if (!string.IsNullOrEmpty(log)) File.AppendAllText(log, line + Environment.NewLine);
        }
    }
}
