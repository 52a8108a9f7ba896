/*
 * Drives the lodge page through bUnit. ReadyApp seeds the type and office lists the form offers,
 * and Open renders the page at a location and waits for its form. Lodge fills the three required
 * fields, submits, and returns the newest export's file name, which is the GRM code. ExportedRow
 * reads the single row that export holds.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using RuTIMS_GRM.Components.Pages;
using SQLite;

namespace RuTIMS_GRM.Tests;

public class LodgeTests
{
    private static async Task<TestApp> ReadyApp()
    {
        var app = new TestApp();
        var lists = app.Get<InternalDatabaseService>();
        // अन्य has Id 2, so every code lodged under it carries 2 as its type segment.
        await lists.SaveGrievanceTypeAsync(new() { new() { Id = 1, GrievanceType = "सेवा प्रवाहमा ढिलाइ" }, new() { Id = 2, GrievanceType = "अन्य" } });
        await lists.SavePlripOfficeNameAsync(new() { new() { Id = 1, OfficeCode = "1001", OfficeName = "मालपोत कार्यालय, काठमाडौं" } });
        return app;
    }

    private static IRenderedComponent<CitizenFeedbackLodge> Open(TestApp app, string uri = "/citizen-feedback/lodge")
    {
        app.Navigate(uri);
        var page = app.Bunit.Render<CitizenFeedbackLodge>();
        // WaitForAssertion retries until #office exists, so the test does not act before the page
        // has finished initialising.
        page.WaitForAssertion(() => page.Find("#office"));
        return page;
    }

    private static async Task<string> Lodge(IRenderedComponent<CitizenFeedbackLodge> page, string description)
    {
        page.Find("#grievanceType").Change("अन्य");
        page.Find("#office").Change("1001");
        page.Find("#description").Change(description);
        await page.Find(".btn-submit").ClickAsync(new MouseEventArgs());
        // The newest file by creation time is the one this submit wrote, and its name without .db3
        // is the GRM code.
        return Path.GetFileNameWithoutExtension(Directory.GetFiles(TestApp.ExportsFolder).OrderBy(File.GetCreationTime).Last());
    }

    private static async Task<FeedbackLodge> ExportedRow(string grmCode)
    {
        var db = new SQLiteAsyncConnection(Path.Combine(TestApp.ExportsFolder, grmCode + ".db3"));
        // Assert.Single needs exactly one row, which holds because the local table is emptied
        // after every export.
        var row = Assert.Single(await db.Table<FeedbackLodge>().ToListAsync());
        await db.CloseAsync();
        return row;
    }

    [Fact]
    public async Task New_grievance_is_exported_alone_with_every_field_and_then_edited_in_place()
    {
        using var app = await ReadyApp();
        // A device culture with Buddhist years must not change the stored fix time.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        Environment.SetEnvironmentVariable("MAUI_GEOLOCATION", "27.7172,85.324,1400");
        var page = Open(app);
        // The fix is taken only while the page initialises, so clearing the variable right after
        // Open leaves later pages without one.
        Environment.SetEnvironmentVariable("MAUI_GEOLOCATION", null);
        page.FindComponents<InputFile>()[0].UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "letter.pdf"));
        page.FindComponents<InputFile>()[1].UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 4, 5 }, "site.jpg"));
        page.Find("#reveal").Change(true);
        foreach (var (id, value) in new[] { ("name", "Sita"), ("mobile", "9800000000"), ("address", "Lalitpur"), ("email", "sita@example.com"), ("fax", "01-5550000") })
            page.Find("#" + id).Change(value);

        var code = await Lodge(page, "Three months late");

        var row = await ExportedRow(code);
        // Office 1001, type Id 2, the current year and serial 1, padded to four digits, give
        // grm-1001-2-{year}-0001.
        Assert.Equal(($"grm-1001-2-{DateTime.Now.Year}-0001", "अन्य", "Three months late", "1001", false), (row.GrmCode, row.GrievanceType, row.Description, row.OfficeCode, row.IsSynced));
        Assert.Equal(("letter.pdf", "site.jpg"), (row.DocumentFileName, row.PhotoFileName));
        // Joining the two attachments shows that each kept its own bytes: 1, 2, 3 for the
        // document, then 4, 5 for the photo.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, row.DocumentBytes!.Concat(row.PhotoBytes!));
        Assert.Equal((true, "Sita", "9800000000", "Lalitpur", "sita@example.com", "01-5550000"), (row.RevealPersonalInfo, row.Name, row.MobileNumber, row.Address, row.Email, row.FaxNumber));
        Assert.Equal((27.7172, 85.324, 1400.0), (row.Latitude, row.Longitude, row.Altitude));
        Assert.True(Guid.TryParse(row.Uuid, out _));
        Assert.InRange(row.GpsDate!.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
        Assert.Empty(await app.Get<ExternalDatabaseService>().GetAllFeedbackLodgeAsync());
        // With no browser page connected, the stub's confirm answers with the accept button. Share
        // is therefore chosen, and the stub writes the shared path to output.
        Assert.Contains($"[Share] Share Database: {Path.Combine(TestApp.ExportsFolder, code)}.db3", app.Output);
        Assert.Equal("/grmList", app.Location);

        app.LogIn(downloaded: true);
        // Edit goes through Details, which imports the exported file into the local table.
        var details = await ObservationTests.Details(app, Path.Combine(TestApp.ExportsFolder, code + ".db3"));
        await ObservationTests.Button(details, "Edit").ClickAsync(new MouseEventArgs());
        // The page opens at the location the Edit button navigated to. It loads the imported row,
        // which has an Id, so Submit updates it and keeps its code.
        var edit = Open(app, app.Location);
        Assert.Equal("Three months late", edit.Find("#description").GetAttribute("value"));
        edit.Find("#description").Change("Four months late");
        await edit.Find(".btn-submit").ClickAsync(new MouseEventArgs());

        // The update keeps the GRM code, so the export overwrites the same file and no second file
        // appears.
        Assert.Equal(new[] { code + ".db3" }, Directory.GetFiles(TestApp.ExportsFolder).Select(Path.GetFileName));
        var edited = await ExportedRow(code);
        // The code, the Uuid and the untouched name carry over; only the description changed.
        Assert.Equal((code, "Four months late", "Sita", row.Uuid), (edited.GrmCode, edited.Description, edited.Name, edited.Uuid));
    }

    [Fact]
    public async Task Empty_fields_are_refused_and_nothing_is_saved()
    {
        using var app = await ReadyApp();
        var page = Open(app);
        page.Find("#grievanceType").Change("अन्य");
        page.Find("#office").Change("1001");
        await page.Find(".btn-submit").ClickAsync(new MouseEventArgs());

        // The description was left empty, so Submit stops at its check before saving anything.
        Assert.Contains("कृपया बिषयवस्तु, विवरण र कार्यालय भर्नुहोस्।", page.Find(".error-bar").TextContent);
        Assert.False(Directory.Exists(TestApp.ExportsFolder));
        Assert.Empty(await app.Get<ExternalDatabaseService>().GetAllFeedbackLodgeAsync());
        Assert.Equal("/citizen-feedback/lodge", app.Location);
    }

    [Fact]
    public async Task Without_a_fix_there_is_no_gps_and_each_grievance_takes_the_next_serial()
    {
        using var app = await ReadyApp();
        // MAUI_GEOLOCATION is unset here, so the stub returns no fix and both grievances keep
        // empty GPS fields.
        var first = await Lodge(Open(app), "one");
        var second = await Lodge(Open(app), "two");

        Assert.Equal($"grm-1001-2-{DateTime.Now.Year}-0001", first);
        // The serial is kept in Preferences rather than in the page, so the second page instance
        // takes 0002.
        Assert.Equal($"grm-1001-2-{DateTime.Now.Year}-0002", second);
        var row = await ExportedRow(second);
        Assert.Equal((null, null, null, null), (row.Latitude, row.Longitude, row.Altitude, row.GpsDateString));
    }
}
