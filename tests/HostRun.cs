using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

// Runs the host (example/) as a player does: typed commands in, printed screen out.
public static class HostRun
{
    public static string NewSave(Dictionary<string, object> values = null)
    {
        string path = Path.Combine(Path.GetTempPath(), "prefs-" + Path.GetRandomFileName() + ".json");
        File.WriteAllText(path, JsonSerializer.Serialize(values ?? new Dictionary<string, object>()));
        return path;
    }

    public static string Run(string prefs, params string[] commands)
    {
        var psi = new ProcessStartInfo("dotnet", "Host.dll")
        {
            WorkingDirectory = System.AppContext.BaseDirectory,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        psi.Environment["PREFS_FILE"] = prefs;
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        p.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        err.Wait();
        return output;
    }
}
