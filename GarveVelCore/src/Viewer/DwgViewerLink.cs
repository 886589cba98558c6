/*
 * Opens drawings in an external viewer whose executable path is read from the registry.
 * TryShowPair serializes a PairViewRequest to JSON. It first offers that JSON to an already
 * running viewer over a named pipe. If no viewer answers, it writes the JSON to a temporary file
 * and launches the executable with --pair-json. TryOpen always starts a new process, passing the
 * file and any non-empty options as command-line arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text.Json.Nodes;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace GarveVel.Core.Viewer;

public sealed class PairViewRequest
{
    public string FileA { get; set; } = string.Empty;

    public string FileB { get; set; } = string.Empty;

    /// <summary>
    /// Copied unchanged into the JSON "kind" key; the value is not checked against any list.
    /// </summary>
    public string Kind { get; set; } = "modified";

    public string Source { get; set; } = string.Empty;

    /// <summary>
    /// Get-only, so callers add entries to this list; each entry becomes a name/old/new object in
    /// the JSON "fields" array.
    /// </summary>
    public List<PairFieldChange> Fields { get; } = new();

    public string? Layout { get; set; }

    public string? HandleA { get; set; }

    public string? HandleB { get; set; }

    public string? BlockName { get; set; }

    public string? TextA { get; set; }

    public string? TextB { get; set; }
}

public sealed class PairFieldChange
{
    public string Name { get; set; } = string.Empty;

    public string? Old { get; set; }

    public string? New { get; set; }
}

public static class DwgViewerLink
{
    private const string LocationKey = @"Software\GarveVel\DwgViewer";
    private const string PipeName = "GarveVel.DwgViewer2.Open";
    /// <summary>
    /// Passing -1 to AllowSetForegroundWindow lets any process take the foreground, so the viewer
    /// can bring its window forward whatever its process id.
    /// </summary>
    private const int AsfwAny = -1;

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int processId);

    public static string? FindExe()
    {
        // The per-user location is checked before the machine-wide 64-bit view, so a per-user path
        // wins. The first path that exists on disk is returned.
        foreach (var (hive, view) in new[]
                 {
                     (RegistryHive.CurrentUser, RegistryView.Default),
                     (RegistryHive.LocalMachine, RegistryView.Registry64),
                 })
        {
            try
            {
                using var baseKey = RegistryKey.OpenBaseKey(hive, view);
                using var key = baseKey.OpenSubKey(LocationKey);
                // A missing key, a value that is not a string, or a path to a file that no longer
                // exists all fall through to the next hive.
                if (key?.GetValue("ExePath") is string path && File.Exists(path))
                {
                    return path;
                }
            }
            catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
            {
                // No read access to that hive's registry view; skip it.
                // ArgumentException (an invalid hive/view combination) is intentionally
                // not caught: the hive/view pairs above are valid on every supported
                // Windows, and swallowing it would silently fall back to another location.
            }
        }

        return null;
    }

    /// <summary>
    /// Hands a diff pair to a running DwgViewer.exe via its named pipe; if none answers,
    /// writes the pair to a temporary payload file and launches the viewer with it.
    /// </summary>
    public static bool TryShowPair(PairViewRequest request)
    {
        var json = ToJson(request);
        // Called before the pipe attempt so that a viewer which is already running can also raise
        // its window when the message arrives.
        AllowSetForegroundWindow(AsfwAny);

        if (TrySendOverPipe(json))
        {
            return true;
        }

        var exe = FindExe();
        if (exe is null)
        {
            return false;
        }

        // A GUID in "N" format (32 hex digits, no hyphens) gives each call its own file name. The
        // file is not deleted here because the launched viewer reads it later.
        var payloadPath = Path.Combine(Path.GetTempPath(), "garvevel-pair-" + Guid.NewGuid().ToString("N") + ".json");

        try
        {
            // UTF8Encoding(false) writes the text without a byte order mark.
            File.WriteAllText(payloadPath, json, new System.Text.UTF8Encoding(false));
            var info = new ProcessStartInfo(exe) { UseShellExecute = false };
            ProcessArgs.Add(info, "--pair-json");
            ProcessArgs.Add(info, payloadPath);
            using var process = Process.Start(info);
            // True means only that a process started, not that the viewer has read the payload.
            return process is not null;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    public static bool TryOpen(string file, string? layout = null, string? handle = null, string? blockName = null, string? text = null)
    {
        var exe = FindExe();
        if (exe is null)
        {
            return false;
        }

        var info = new ProcessStartInfo(exe) { UseShellExecute = false };
        // The file goes first as a positional argument, ahead of any options.
        ProcessArgs.Add(info, file);
        AddOption(info, "--layout", layout);
        AddOption(info, "--handle", handle);
        AddOption(info, "--block", blockName);
        AddOption(info, "--text", text);

        try
        {
            AllowSetForegroundWindow(AsfwAny);
            using var process = Process.Start(info);
            return process is not null;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }

    private static void AddOption(ProcessStartInfo info, string name, string? value)
    {
        // A null or empty value adds neither the flag nor a value. For example, layout "" adds
        // nothing to the command line.
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        ProcessArgs.Add(info, name);
        ProcessArgs.Add(info, value!);
    }

    private static bool TrySendOverPipe(string json)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
            // Waits at most 150 ms for a listening viewer. A resulting TimeoutException returns
            // false, and the caller then falls back to launching a new process.
            client.Connect(150);
            using var writer = new StreamWriter(client, new System.Text.UTF8Encoding(false));
            // Sent as a single line prefixed with "pair:". Disposing the writer at the end of the
            // try block flushes the line before the pipe closes.
            writer.WriteLine("pair:" + json);
            return true;
        }
        catch (Exception ex) when (ex is TimeoutException or IOException)
        {
            return false;
        }
    }

    private static string ToJson(PairViewRequest r)
    {
        // Null optional properties are written as JSON null, so every key is present in the
        // output.
        var root = new JsonObject
        {
            ["a"] = r.FileA,
            ["b"] = r.FileB,
            ["source"] = r.Source,
            ["kind"] = r.Kind,
            ["layout"] = r.Layout,
            ["handleA"] = r.HandleA,
            ["handleB"] = r.HandleB,
            ["block"] = r.BlockName,
            ["textA"] = r.TextA,
            ["textB"] = r.TextB,
        };

        var fields = new JsonArray();
        foreach (var f in r.Fields)
        {
            fields.Add(new JsonObject { ["name"] = f.Name, ["old"] = f.Old, ["new"] = f.New });
        }

        root["fields"] = fields;
        return root.ToJsonString();
    }
}
