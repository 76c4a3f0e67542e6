using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;

// Runs the host (example/) as a player does: typed commands in, printed screen out.
public static class HostRun
{
    // A save written through the PlayerPrefs stand-in: ints as ints, strings as they are, the rest as JSON;
    // the keys in `encrypted` go through EncryptedPlayerPrefs as the game writes them.
    public static string NewSave(Dictionary<string, object> values = null, Dictionary<string, object> encrypted = null)
    {
        string path = Path.Combine(Path.GetTempPath(), "prefs-" + Path.GetRandomFileName() + ".json");
        System.Environment.SetEnvironmentVariable("PREFS_FILE", path);
        Engine.Reset();
        foreach (var p in values ?? new Dictionary<string, object>())
            if (p.Value is int i) PlayerPrefs.SetInt(p.Key, i);
            else PlayerPrefs.SetString(p.Key, p.Value as string ?? Json.Serialize(p.Value));
        foreach (var p in encrypted ?? new Dictionary<string, object>())
            if (p.Value is int i) EncryptedPlayerPrefs.SetInt(p.Key, i);
            else EncryptedPlayerPrefs.SetString(p.Key, p.Value as string ?? Json.Serialize(p.Value));
        PlayerPrefs.Save();
        Engine.Reset();
        return path;
    }

    // Fails the test on any script error the host printed.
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
        Xunit.Assert.DoesNotContain("\nerror ", "\n" + output);
        return output;
    }

    // Runs the host under a locale, as on a phone set to that language.
    public static string InLocale(string locale, System.Func<string> run)
    {
        System.Environment.SetEnvironmentVariable("LC_ALL", locale);
        try { return run(); }
        finally { System.Environment.SetEnvironmentVariable("LC_ALL", null); }
    }

    // Every value shown for a label, oldest first.
    public static List<string> Values(string output, string path) =>
        output.Split('\n').Where(l => l.StartsWith(path + ": ")).Select(l => l.Substring(path.Length + 2)).ToList();

    // The output from the last line that starts with `from`.
    public static string After(string output, string from) => output.Substring(output.LastIndexOf(from));

    // Reads a saved key back through the stand-ins, as the game would on its next start.
    public static Dictionary<string, object> Saved(string save, string key, bool encrypted = false)
    {
        System.Environment.SetEnvironmentVariable("PREFS_FILE", save);
        Engine.Reset();
        string json = encrypted ? EncryptedPlayerPrefs.GetString(key, "{}") : PlayerPrefs.GetString(key, "{}");
        Engine.Reset();
        return (Dictionary<string, object>)Json.Deserialize(json);
    }
}
