/*
 * Gates navigation from the home page on the user session. One path requires both a login and
 * downloaded server data, and another requires only a login. Each failed check shows a native
 * alert on the main thread and returns without navigating. Starting a new lodge clears a table
 * through the external database service before applying the stricter gate.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel;
using RuTIMS_GRM.Services;

namespace RuTIMS_GRM.Components.Pages
{
    public partial class Home
    {

        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private UserSessionService UserSession { get; set; }
        [Inject] private ExternalDatabaseService DatabaseEx { get; set; }


        /// <summary>
        /// Checks login, then downloaded data, stopping at the first one that fails.
        /// </summary>
        private async Task NavigateIfReady(string url)
        {
            if (!UserSession.IsUserLoggedIn())
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(
                    "Login Required!",
                    "Please login first to continue.",
                    "OK");
                });


                return;
            }

            // Only reached by a logged-in user.
            if (!UserSession.IsDownloadFromServer())
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(
                        "Download Data From Server!",
                        "Please download data from server first. Go to Settings → Download Data From Server.",
                        "OK");
                });
                
                return;
            }

            NavigationManager.NavigateTo(url);
        }

        /// <summary>
        /// Same as NavigateIfReady, but with no downloaded-data check.
        /// </summary>
        private async Task NavigateIfLoggedIn(string url)
        {
            if (!UserSession.IsUserLoggedIn())
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(
                    "Login Required!",
                    "Please login first to continue.",
                    "OK");
                });

                return;
            }

            NavigationManager.NavigateTo(url);
        }
        private async Task StartNewLodge()
        {
            // The table is cleared before the gate runs, so it is emptied even when the checks
            // then block navigation.
            await DatabaseEx.clearTable();
            await NavigateIfReady("/citizen-feedback/lodge");
        }
    }
}
