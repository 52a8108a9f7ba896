/*
 * Runs the jobs that call the server: signing in, downloading the grievance type and office lists,
 * uploading an export from the details page, searching grievance status, and sending reminders.
 * Each test points TestApp at FeedbackServer.Url. The unreachable-server test keeps the default
 * address instead, where nothing answers. Stored login and download state is checked through
 * Preferences, and alerts through the captured standard output. SignIn and Search render a page,
 * fill its fields, submit, and return the rendered page for further asserts.
 */
using Microsoft.AspNetCore.Components.Web;
using RuTIMS_GRM.Components.Pages;

namespace RuTIMS_GRM.Tests;

/// <summary>The jobs that talk to the server, against its replacement.</summary>
public class ServerTests
{
    /// <summary>
    /// Navigating to /login first gives the page a starting location, so a later redirect shows in
    /// app.Location. Change sets each bound field before the form is submitted.
    /// </summary>
    private static async Task<IRenderedComponent<Login>> SignIn(TestApp app, string email, string password)
    {
        app.Navigate("/login");
        var login = app.Bunit.Render<Login>();
        login.Find("#loginEmail").Change(email);
        login.Find("#loginPassword").Change(password);
        await login.Find("form").SubmitAsync();
        return login;
    }

    [Fact]
    public async Task Login_with_a_known_user_signs_in_and_goes_home()
    {
        using var app = new TestApp(FeedbackServer.Url);
        await SignIn(app, "citizen@example.com", "citizen123");

        // A successful login stores user_flag 1, the email and the user type.
        Assert.Equal((1, "citizen@example.com", "citizen"), (Preferences.Get("user_flag", 0), Preferences.Get("email", ""), Preferences.Get("user_type", "")));
        Assert.Contains("[Alert] Welcome: Logged in as citizen@example.com", app.Output);
        Assert.Equal("/", app.Location);
    }

    [Fact]
    public async Task Login_refuses_a_wrong_password_and_empty_fields()
    {
        using var app = new TestApp(FeedbackServer.Url);
        var wrong = await SignIn(app, "citizen@example.com", "nope");
        Assert.Contains("Invalid email or password. Please try again.", wrong.Markup);

        // Empty fields must show both required messages and not the credentials error.
        var empty = await SignIn(app, "", "");
        Assert.Contains("Email/Username is required.", empty.Markup);
        Assert.Contains("Password is required.", empty.Markup);
        Assert.DoesNotContain("Invalid email or password", empty.Markup);

        // After both failed attempts nothing is stored, and the page stays on /login.
        Assert.Equal((0, ""), (Preferences.Get("user_flag", 0), Preferences.Get("email", "")));
        Assert.Equal("/login", app.Location);
    }

    [Fact]
    public async Task Download_twice_stores_both_lists_once_each_with_the_server_ids_and_sets_the_flag()
    {
        using var app = new TestApp(FeedbackServer.Url);
        // Marks the user logged in but not yet downloaded, so Settings goes ahead with the fetch.
        app.LogIn(downloaded: false);
        // Two separate renders and clicks download twice, yet each list must still hold every item
        // only once.
        await app.Bunit.Render<Settings>().Find("button").ClickAsync(new MouseEventArgs());
        await app.Bunit.Render<Settings>().Find("button").ClickAsync(new MouseEventArgs());

        Assert.Contains("[Alert] Success: Data fetched successfully", app.Output);
        Assert.Equal(1, Preferences.Get("download_from_server", 0));
        var lists = app.Get<InternalDatabaseService>();
        // The gap at Id 5 shows that the ids stored are the server's own, not a local renumbering.
        Assert.Equal(new[] { 1, 2, 3, 4, 6 }, (await lists.GetDistinctGrievanceTypeAsync()).Select(t => t.Id));
        Assert.Equal(new[] { (1, "1001"), (2, "1002"), (3, "2001") }, (await lists.GetDistinctPlripOfficeNameAsync()).Select(o => (o.Id, o.OfficeCode)));
    }

    [Fact]
    public async Task Download_with_the_server_unreachable_reports_an_error()
    {
        // With the default address nothing answers, so the fetch fails and the download flag stays
        // 0.
        using var app = new TestApp();
        app.LogIn(downloaded: false);
        await app.Bunit.Render<Settings>().Find("button").ClickAsync(new MouseEventArgs());

        Assert.Contains("[Alert] Error: Failed to fetch data from server", app.Output);
        Assert.Equal(0, Preferences.Get("download_from_server", 0));
    }

    [Fact]
    public async Task Upload_from_details_hands_the_record_to_the_server_and_locks_it()
    {
        using var app = new TestApp(FeedbackServer.Url);
        // Office code 1002 is expected to come back from the server carrying its office name.
        var path = await app.ExportAsync(new FeedbackLodge { GrmCode = "grm-1002-2-2026-9001", GrievanceType = "कर्मचारीको व्यवहार", Description = "ढिलो", OfficeCode = "1002" });
        var page = await ObservationTests.Details(app, path);
        await ObservationTests.Button(page, "Upload").ClickAsync(new MouseEventArgs());

        // The server fetch returns a list, and Single asserts it holds exactly one copy of the
        // upload.
        var held = Assert.Single((await app.Get<FeedbackLodgeService>().FetchFeedbackLodgeAsync("grm-1002-2-2026-9001"))!);
        Assert.Equal(("ढिलो", "मालपोत कार्यालय, ललितपुर", "Pending"), (held.GrievanceDesc, held.OfficeName, held.Status));
        Assert.True((await app.Get<ExportService>().GetExportedDatabasesAsync()).Single().IsUploaded);
        // Once uploaded, the page disables Edit and Upload and navigates back to the list.
        Assert.True(ObservationTests.Button(page, "Edit").HasAttribute("disabled"));
        Assert.True(ObservationTests.Button(page, "Upload").HasAttribute("disabled"));
        Assert.Equal("/grmList", app.Location);
    }

    /// <summary>
    /// Renders the status page, types the code into its text box and clicks submit.
    /// </summary>
    private static async Task<IRenderedComponent<CitizenFeedbackStatus>> Search(TestApp app, string code)
    {
        var status = app.Bunit.Render<CitizenFeedbackStatus>();
        status.Find("input[type=text]").Change(code);
        await status.Find(".btn-submit").ClickAsync(new MouseEventArgs());
        return status;
    }

    [Fact]
    public async Task Status_shows_an_uploaded_grievance_and_refuses_unknown_or_empty_codes()
    {
        using var app = new TestApp(FeedbackServer.Url);
        // Uploads straight through UploadService, without the details page.
        await app.Get<UploadService>().UploadFileAsync(await app.ExportAsync(new FeedbackLodge { GrmCode = "grm-2001-3-2026-9002", GrievanceType = "अन्य", OfficeCode = "2001" }));

        // The spaces around the code are expected to be trimmed. An empty description shows as
        // "-", and the date shown is today's, in M/d/yyyy form.
        var card = (await Search(app, " grm-2001-3-2026-9002 ")).Find(".result-card").TextContent;
        foreach (var text in new[] { "grm-2001-3-2026-9002", "अन्य", "Description\n-", DateTime.Now.ToString("M/d/yyyy"), "नापी कार्यालय, भक्तपुर", "Pending" })
            Assert.Contains(text, card);
        Assert.Equal("status-badge status-pending", (await Search(app, "grm-2001-3-2026-9002")).Find(".status-badge").ClassName);
        Assert.Contains("कुनै डाटा फेला परेन। कृपया दर्ता नम्बर जाँच गर्नुहोस्।", (await Search(app, "grm-none")).Markup);
        // A blank code gets the fill-in prompt instead of the not-found text.
        Assert.Contains("कृपया दर्ता नम्बर भर्नुहोस्।", (await Search(app, "  ")).Markup);
    }

    [Fact]
    public async Task Reminder_is_sent_after_seven_days_and_refused_before()
    {
        using var app = new TestApp(FeedbackServer.Url);
        var wait = "तपाईंले स्मरण/स्पष्टीकरण पठाउनुअघि कम्तिमा 7 दिन पर्खनुपर्छ। कृपया 7 दिन पछि पुन: प्रयास गर्नुहोस्।";
        // This code is never uploaded here. The server must already hold it with a date old enough
        // for a reminder.
        var old = await Search(app, "grm-1001-1-2026-0001");
        // The selector picks the first button in the section that directly follows the result
        // card.
        await old.Find(".result-card + .grm-section button").ClickAsync(new MouseEventArgs());
        Assert.Contains("तपाईंको स्मरण/स्पष्टीकरण सफलतापूर्वक पेश गरियो।", old.Markup);
        var kept = (await app.Get<FeedbackLodgeService>().FetchFeedbackLodgeAsync("grm-1001-1-2026-0001"))![0];
        // The first ten characters of RemClarDate must be today's date in yyyy-MM-dd form.
        Assert.Equal((true, DateTime.Now.ToString("yyyy-MM-dd")), (kept.Reminder, kept.RemClarDate![..10]));

        // A second click right after a successful reminder is refused with the seven-day message.
        await old.Find(".result-card + .grm-section button").ClickAsync(new MouseEventArgs());
        Assert.Contains(wait, old.Markup);

        // A record uploaded just now is under seven days old, so its reminder is refused and
        // RemClarDate stays null.
        await app.Get<UploadService>().UploadFileAsync(await app.ExportAsync(new FeedbackLodge { GrmCode = "grm-1001-4-2026-9003", OfficeCode = "1001" }));
        var fresh = await Search(app, "grm-1001-4-2026-9003");
        await fresh.Find(".result-card + .grm-section button").ClickAsync(new MouseEventArgs());
        Assert.Contains(wait, fresh.Markup);
        Assert.Null((await app.Get<FeedbackLodgeService>().FetchFeedbackLodgeAsync("grm-1001-4-2026-9003"))![0].RemClarDate);
    }
}
