/*
 * Checks where each of the home screen's four entries leads for a logged-out user, a logged-in
 * user without downloaded data, and a ready user. TapAll taps lodge, status, observations and
 * settings in that order and compares the location after each tap with the expected path.
 */
using Microsoft.AspNetCore.Components.Web;
using RuTIMS_GRM.Components.Pages;

namespace RuTIMS_GRM.Tests;

public class HomeTests
{
    private static async Task TapAll(IRenderedComponent<Home> home, TestApp app, params string[] expectedPaths)
    {
        var targets = new[] { "button.btn-navy", "button.btn-green", "a[aria-label='My Observations']", "a[aria-label='My Settings']" };
        for (var i = 0; i < targets.Length; i++)
        {
            await home.Find(targets[i]).ClickAsync(new MouseEventArgs());
            Assert.Equal(expectedPaths[i], app.Location);
            // Resetting to the root before the next tap means a tap that navigates nowhere leaves
            // the location at /, which is what the refused cases expect.
            app.Navigate("/");
        }
    }

    [Fact]
    public async Task Logged_out_every_tap_asks_for_login_and_stays()
    {
        using var app = new TestApp();
        await TapAll(app.Bunit.Render<Home>(), app, "/", "/", "/", "/");
        // Splitting on the alert text gives one more piece than there are occurrences, so 4 means
        // one login alert for each tap.
        Assert.Equal(4, app.Output.Split("[Alert] Login Required!").Length - 1);
    }

    [Fact]
    public async Task Logged_in_without_data_asks_for_download_except_settings()
    {
        using var app = new TestApp();
        app.LogIn(downloaded: false);
        await TapAll(app.Bunit.Render<Home>(), app, "/", "/", "/", "/settings");
        // Settings opens without downloaded data, so only the other three taps raise the download
        // alert.
        Assert.Equal(3, app.Output.Split("[Alert] Download Data From Server!").Length - 1);
    }

    [Fact]
    public async Task Ready_user_reaches_each_screen_and_the_lodge_button_empties_the_local_table()
    {
        using var app = new TestApp();
        app.LogIn(downloaded: true);
        // A row left in the local table, which must be gone once the taps are done.
        await app.Get<ExternalDatabaseService>().InsertFeedbackLodgeAsync(new FeedbackLodge { GrmCode = "left-over" });

        await TapAll(app.Bunit.Render<Home>(), app, "/citizen-feedback/lodge", "/citizen-feedback/view_status", "/grmList", "/settings");

        Assert.Empty(await app.Get<ExternalDatabaseService>().GetAllFeedbackLodgeAsync());
        Assert.DoesNotContain("[Alert]", app.Output);
    }
}
