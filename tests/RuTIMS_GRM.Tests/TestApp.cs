/*
 * Each instance points app data at a new temp folder and sets the server address through
 * environment variables before building the app with MauiProgram. Its bUnit context falls back to
 * the app's services, so rendered pages use the real services. Standard output is redirected into
 * a StringWriter until Dispose restores it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RuTIMS_GRM;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RuTIMS_GRM.Tests;

/// <summary>
/// The app as MauiProgram joins it, over a fresh app data folder, with its pages rendered by bUnit
/// and the alerts it writes to standard output kept.
/// </summary>
public sealed class TestApp : IDisposable
{
    private readonly StringWriter _output = new();
    /// <summary>
    /// Captured at construction, so Dispose can restore the console.
    /// </summary>
    private readonly TextWriter _console = Console.Out;

    public BunitContext Bunit { get; } = new();
    public IServiceProvider Services { get; }

    /// <summary>
    /// The default address uses port 1, so a test that needs no server gets failing network calls.
    /// </summary>
    public TestApp(string server = "http://127.0.0.1:1")
    {
        Environment.SetEnvironmentVariable("MAUI_APPDATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "grm-tests", Guid.NewGuid().ToString("N"), "files"));
        Environment.SetEnvironmentVariable("GRM_SERVER_URL", server);
        Services = MauiProgram.CreateMauiApp().Services;
        // Resolves the Application once, so it is constructed before any page renders.
        Services.GetRequiredService<Microsoft.Maui.Controls.Application>();
        Bunit.Services.AddFallbackServiceProvider(Services);
        // Loose mode answers JS interop calls that no test set up with defaults instead of
        // throwing.
        Bunit.JSInterop.Mode = JSRuntimeMode.Loose;
        Console.SetOut(_output);
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public string Output => _output.ToString();

    /// <summary>
    /// Keeps only the path and query, so tests compare relative routes such as "/grmList".
    /// </summary>
    public string Location => new Uri(Bunit.Services.GetRequiredService<NavigationManager>().Uri).PathAndQuery;

    public void Navigate(string uri) => Bunit.Services.GetRequiredService<NavigationManager>().NavigateTo(uri);

    public static string ExportsFolder => System.IO.Path.Combine(FileSystem.AppDataDirectory, "exports");

    public void LogIn(bool downloaded)
    {
        Preferences.Set("user_flag", 1);
        if (downloaded) Preferences.Set("download_from_server", 1);
    }

    /// <summary>Lodges one record locally and exports it as the lodge page does.</summary>
    public async Task<string> ExportAsync(FeedbackLodge record)
    {
        var local = Get<ExternalDatabaseService>();
        await local.InsertFeedbackLodgeAsync(record);
        var (_, _, path) = await Get<ExportService>().ExportDatabaseByDbNameAsync(record.GrmCode!);
        // Clearing the local table after exporting means the next export in the same test holds
        // only its own record.
        await local.clearTable();
        return path!;
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        Bunit.Dispose();
    }
}
