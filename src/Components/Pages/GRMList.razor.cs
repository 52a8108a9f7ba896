/*
 * Loads the list of exported databases when the page starts and lets the user open one in a
 * details page. The loading flag and re-renders around the fetch let the markup show progress.
 * Opening an entry escapes its file path into a query string and then passes through a gate. The
 * gate shows a native alert and stops unless the user is logged in and has downloaded server data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel;
using RuTIMS_GRM.Services;
using System.Linq;

namespace RuTIMS_GRM.Components.Pages
{
    public partial class GRMList
    {
        [Inject] private LoadingService LoadingService { get; set; }
        [Inject] private ExportService ExportSvc { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private UserSessionService UserSession { get; set; }
        private bool isLoading = false;
        private List<ExportedDbInfo>? exportedDbs;

        protected override async Task OnInitializedAsync()
        {
            await LoadExportedDatabases();
        }

        private async Task LoadExportedDatabases()
        {
            // Set the flag and re-render before awaiting so the loading state is visible during
            // the fetch.
            isLoading = true;
            StateHasChanged();
            // exportedDbs stays null until this call returns.
            exportedDbs = await ExportSvc.GetExportedDatabasesAsync();
            isLoading = false;
            StateHasChanged();
        }

        private void ViewDb(string filePath)
        {
            // For example, "a b&c" becomes "a%20b%26c", so the whole path stays a single FilePath
            // value.
            var encodedPath = Uri.EscapeDataString(filePath); // ← encode special chars
            NavigateIfReady($"/grmDetails?FilePath={encodedPath}");
        }
        private async Task NavigateIfReady(string url)
        {
            // Login is checked first, so a user who is neither logged in nor has downloaded data
            // sees only the login alert.
            if (!UserSession.IsUserLoggedIn())
            {
                // DisplayAlert is a UI call, so it runs on the main thread.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(
                    "Login Required!",
                    "Please login first to continue.",
                    "OK");
                });


                return;
            }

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

            // Reached only when both checks pass.
            NavigationManager.NavigateTo(url);
        }
    }
}
