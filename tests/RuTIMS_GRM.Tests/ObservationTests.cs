/*
 * Drives the grievance list and details pages through bUnit, exporting single records to .db3
 * files and checking what the pages render and what their buttons do. Details opens the details
 * page for one file and waits for it to load. Button finds the single button whose text contains a
 * label. ServerTests reuses both helpers. Each test builds its own TestApp, so its exports land in
 * a fresh app data folder.
 */
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components.Web;
using RuTIMS_GRM.Components.Pages;
using SQLite;

namespace RuTIMS_GRM.Tests;

public class ObservationTests
{
    /// <summary>
    /// The one latitude value, when given, fills latitude, longitude and altitude together. Null
    /// leaves all three empty, and the details test uses that to switch the GPS section on or off.
    /// </summary>
    private static FeedbackLodge Record(string code, double? latitude = null) => new()
    {
        GrmCode = code, GrievanceType = "सेवा प्रवाह", Description = "Late service", OfficeCode = "KTM01",
        Latitude = latitude, Longitude = latitude, Altitude = latitude, GpsDateString = "2026-01-02 03:04:05"
    };

    /// <summary>
    /// Opens the exported file directly and sets is_synced on every row, so the list shows it as
    /// uploaded without any server. Closing the connection releases the file.
    /// </summary>
    private static async Task MarkSynced(string path)
    {
        var db = new SQLiteAsyncConnection(path);
        await db.ExecuteAsync("UPDATE table_feedback_lodge SET is_synced = 1");
        await db.CloseAsync();
    }

    [Fact]
    public async Task List_shows_exports_newest_first_with_their_upload_state()
    {
        using var app = new TestApp();
        // Before any export exists, the list renders its empty-state text.
        Assert.Contains("कुनै गुनासो छैन।", app.Bunit.Render<GRMList>().Markup);

        await MarkSynced(await app.ExportAsync(Record("grm-old")));
        // The delay spaces the two exports apart in time, so their newest-first order is distinct.
        await Task.Delay(50);
        await app.ExportAsync(Record("grm-new"));

        var list = app.Bunit.Render<GRMList>();
        // The list loads asynchronously, so wait for both cards before indexing them.
        list.WaitForAssertion(() => Assert.Equal(2, list.FindAll(".obs-card").Count));
        var cards = list.FindAll(".obs-card");
        Assert.Contains("grm-new.db3", cards[0].TextContent);
        Assert.Contains("Pending", cards[0].TextContent);
        Assert.Contains("grm-old.db3", cards[1].TextContent);
        Assert.Contains("Uploaded", cards[1].TextContent);
    }

    internal static async Task<IRenderedComponent<GrmDetails>> Details(TestApp app, string path)
    {
        // EscapeDataString keeps the slashes and other characters of the path inside the single
        // FilePath query value.
        app.Navigate($"/grmDetails?FilePath={Uri.EscapeDataString(path)}");
        var page = app.Bunit.Render<GrmDetails>();
        // Waits until the loading text is gone, so callers see either the record or the not-found
        // text.
        page.WaitForAssertion(() => Assert.DoesNotContain("Loading...", page.Markup));
        return page;
    }

    /// <summary>
    /// Single throws unless exactly one button contains the label.
    /// </summary>
    internal static IElement Button(IRenderedComponent<GrmDetails> page, string label) =>
        page.FindAll("button").Single(b => b.TextContent.Contains(label));

    [Fact]
    public async Task Details_show_the_record_and_gps_only_when_it_has_a_latitude()
    {
        using var app = new TestApp();
        // Latitude 27.7 is expected back with six decimals, as "27.700000".
        var gpsPage = await Details(app, await app.ExportAsync(Record("grm-gps", 27.7)));
        var plainPage = await Details(app, await app.ExportAsync(Record("grm-plain")));

        Assert.Equal("grm-gps", gpsPage.Find(".grm-code-value").TextContent);
        foreach (var text in new[] { "सेवा प्रवाह", "Late service", "KTM01", "GPS स्थान विवरण", "27.700000", "2026-01-02 03:04:05", "Pending" })
            Assert.Contains(text, gpsPage.Markup);
        Assert.Contains("grm-plain", plainPage.Markup);
        Assert.DoesNotContain("GPS स्थान विवरण", plainPage.Markup);
        // A path with no file behind it renders the not-found text rather than failing.
        Assert.Contains("कुनै डाटा फेला परेन।", (await Details(app, "/no/such/file.db3")).Markup);
    }

    [Fact]
    public async Task Delete_removes_the_export_and_returns_to_the_list()
    {
        using var app = new TestApp();
        var path = await app.ExportAsync(Record("grm-del"));
        await Button(await Details(app, path), "Delete").ClickAsync(new MouseEventArgs());
        Assert.False(File.Exists(path));
        Assert.Equal("/grmList", app.Location);
    }

    [Fact]
    public async Task Upload_without_a_server_fails_and_leaves_the_record_pending()
    {
        using var app = new TestApp();
        var path = await app.ExportAsync(Record("grm-up"));
        var page = await Details(app, path);
        await Button(page, "Upload").ClickAsync(new MouseEventArgs());

        // Nothing listens on the default address, so the upload fails. The failure shows as an
        // alert on standard output, and the export stays not uploaded.
        Assert.Contains("[Alert] Upload Failed: Network error", app.Output);
        Assert.Contains("Pending", page.Markup);
        Assert.False((await app.Get<ExportService>().GetExportedDatabasesAsync()).Single().IsUploaded);
    }

    [Fact]
    public async Task Edit_imports_the_export_and_opens_the_lodge_page_with_its_code()
    {
        using var app = new TestApp();
        // The '&' in the code checks escaping: it must reach the lodge page query as %26.
        var page = await Details(app, await app.ExportAsync(Record("grm-edit&1")));
        await Button(page, "Edit").ClickAsync(new MouseEventArgs());

        // Edit imports the export back into the local database, so the record can be found there
        // by its code.
        Assert.Equal("Late service", (await app.Get<ExternalDatabaseService>().GetFeedbackLodgeByGrmCodeAsync("grm-edit&1"))!.Description);
        Assert.Equal("/citizen-feedback/lodge?GrmCode=grm-edit%261", app.Location);
    }
}
