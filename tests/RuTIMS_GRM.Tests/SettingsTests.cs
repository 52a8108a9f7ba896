/*
 * Clicking Settings' download button while logged out must show a login alert, leave the download
 * flag at 0 and store no grievance types.
 */
using Microsoft.AspNetCore.Components.Web;
using RuTIMS_GRM.Components.Pages;

namespace RuTIMS_GRM.Tests;

public class SettingsTests
{
    [Fact]
    public async Task Download_when_logged_out_asks_for_login_and_fetches_nothing()
    {
        using var app = new TestApp();
        await app.Bunit.Render<Settings>().Find("button").ClickAsync(new MouseEventArgs());

        Assert.Contains("[Alert] Login Required: Please login first", app.Output);
        Assert.Equal(0, Preferences.Get("download_from_server", 0));
        Assert.Empty(await app.Get<InternalDatabaseService>().GetDistinctGrievanceTypeAsync());
    }
}
