/*
 * Renders the settings page, which has a button that downloads grievance types and office names
 * into local storage and a link back home. DownloadData first checks the login state. It then sets
 * isLoading and forces a render so the button is disabled and reads "Downloading...". It runs the
 * two fetches in order, reports the result with native alerts, and resets isLoading in finally.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Controls;
using RuTIMS_GRM.Services;

namespace RuTIMS_GRM.Components.Pages
{
    [Route("/settings")]
    public class Settings : ComponentBase
    {
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private PlripOfficeNameService PlripOfficeName { get; set; } = default!;
        [Inject] private GrievanceTypeDataService GrievanceTypeData { get; set; } = default!;
        [Inject] private UserSessionService UserSessionService { get; set; } = default!;
        /// <summary>
        /// Controls both the disabled state and the label of the download button; only DownloadData
        /// changes it.
        /// </summary>
        private bool isLoading = false;

        /// <summary>
        /// The media queries make the button 400px wide on screens 768px or wider and full width on
        /// narrower screens.
        /// </summary>
        private const string SettingsStyles = """
            <style>
                .center-container {
                    display: flex;
                    justify-content: center;
                }

                @media (min-width: 768px) {
                    .center-container button {
                        width: 400px !important;
                    }
                }

                @media (max-width: 767px) {
                    .center-container button {
                        width: 100% !important;
                        max-width: 100%;
                    }
                }
            </style>
            """;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, SettingsStyles);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "padding-top: 60px; padding-bottom: 90px;");
            builder.AddMarkupContent(3, "<h3 style=\"text-align: center; font-weight:bold\">Settings</h3>\n<hr>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "center-container");
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "btn btn-secondary px-4 py-2 w-100 w-md-auto");
            builder.AddAttribute(8, "style", "max-width: 400px;");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadData));
            // The button is disabled while a download is running, which blocks a second click from
            // starting another one.
            builder.AddAttribute(10, "disabled", isLoading);
            if (isLoading)
            {
                builder.AddMarkupContent(11, "<span>Downloading...</span>");
            }
            else
            {
                builder.AddMarkupContent(12, "<span>Download Data From Server</span>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "style", "text-align:center; margin-top:30px;");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "style", "border:none; background:none; text-decoration:underline; color:blue;");
            builder.AddMarkupContent(19, "<small>Back to Home</small>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Downloads and stores server data, guarding the work with a login check and reporting the
        /// outcome through alerts.
        /// </summary>
        private async Task DownloadData()
        {
            if (!UserSessionService.IsUserLoggedIn())
            {
                // When the user is not logged in, the method returns before isLoading changes, so
                // the button never enters the loading state.
                await Application.Current.MainPage.DisplayAlert("Login Required", "Please login first to sync data from server", "OK");
                return;
            }
            isLoading = true;
            // The explicit render makes "Downloading..." appear before the first network await,
            // instead of only after the handler completes.
            StateHasChanged();
            try
            {
                // Only this result decides which alert is shown and whether the download flag is
                // stored.
                bool success = await GrievanceTypeData.FetchAndSaveGrievanceTypeAsync();

                // Runs whether or not the grievance-type fetch succeeded; its return value is
                // ignored, and an exception from it is handled by the catch below.
                await PlripOfficeName.FetchAndSavePlripOfficeNameAsync();

                if (success)
                {                  
                    // Stored only when the grievance-type fetch reported success.
                    Preferences.Set("download_from_server", 1);
                    await Application.Current.MainPage.DisplayAlert("Success", "Data fetched successfully", "OK");
                }
                else
                {                  
                    await Application.Current.MainPage.DisplayAlert("Error", "Failed to fetch data from server", "OK");
                }
            }
            catch (Exception ex)
            {               
                // Shows the message of any exception thrown by either fetch or by the success or
                // error alert.
                await Application.Current.MainPage.DisplayAlert("Error", $"Error: {ex.Message}", "OK");
            }
            finally
            {
                // Runs after both success and exceptions, so the button is always re-enabled and
                // its label restored.
                isLoading = false;
                StateHasChanged();
            }

        }


        private void GoBack()
        {
            // Navigates within the app without forcing a full page reload.
            NavigationManager.NavigateTo("/", false);
        }
    }
}
