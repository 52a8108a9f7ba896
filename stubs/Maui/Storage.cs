// Stands in for .NET MAUI on this machine: the app data folder and Preferences.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    /// <summary>
    /// $MAUI_APPDATA, else ~/.local/share/RuTIMS_GRM/files; read at each call and created.
    /// </summary>
    public static string AppDataDirectory
    {
        get
        {
            // Unlike MAUI, which gives a fixed app data folder for each platform, this stub lets
            // an environment variable move the folder, and preferences.json moves with it because
            // StorePath is built from it.
            var dir = Environment.GetEnvironmentVariable("MAUI_APPDATA");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RuTIMS_GRM", "files");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

/// <summary>
/// Kept in preferences.json beside the app data folder, so values last across restarts.
/// </summary>
public static class Preferences
{
    private static readonly object Gate = new();

    private static string StorePath =>
        Path.Combine(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(FileSystem.AppDataDirectory))!, "preferences.json");

    private static Dictionary<string, string> Load() =>
        File.Exists(StorePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(StorePath)) ?? new()
            : new();

    private static void Change(Action<Dictionary<string, string>> change)
    {
        lock (Gate)
        {
            var values = Load();
            change(values);
            File.WriteAllText(StorePath, JsonSerializer.Serialize(values));
        }
    }

    private static string? Read(string key)
    {
        lock (Gate)
            return Load().TryGetValue(key, out var value) ? value : null;
    }

    public static int Get(string key, int defaultValue) =>
        int.TryParse(Read(key), out var value) ? value : defaultValue;

    public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

    public static void Set(string key, int value) => Change(v => v[key] = value.ToString());

    public static void Set(string key, string? value) => Change(v =>
    {
        if (value is null) v.Remove(key); else v[key] = value;
    });

    public static void Remove(string key) => Change(v => v.Remove(key));
}
