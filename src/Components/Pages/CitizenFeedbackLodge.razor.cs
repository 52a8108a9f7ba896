using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using RuTIMS_GRM.Data;
using RuTIMS_GRM.Services;

namespace RuTIMS_GRM.Components.Pages
{
    /// <summary>
    /// Lodges a new grievance, or with ?GrmCode= edits the one that Details imported into the local
    /// table. Either way the record is then exported to its own file and the local table emptied.
    /// </summary>
    public partial class CitizenFeedbackLodge
    {
        [Parameter] [SupplyParameterFromQuery] public string? GrmCode { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private InternalDatabaseService DatabaseIn { get; set; } = default!;
        [Inject] private ExternalDatabaseService DatabaseEx { get; set; } = default!;
        [Inject] private ExportService ExportSvc { get; set; } = default!;

        /// <summary>
        /// Attachments are kept inline in the record, so each is read whole up to this size.
        /// </summary>
        private const long MaxFileSize = 10 * 1024 * 1024;

        private FeedbackLodge? feedback;
        private List<GrievanceTypeData> grievanceTypes = new();
        private List<PlripOfficeNameData> offices = new();
        private string? errorMessage;
        private bool isSaving = false;

        protected override async Task OnInitializedAsync()
        {
            grievanceTypes = await DatabaseIn.GetDistinctGrievanceTypeAsync();
            offices = await DatabaseIn.GetDistinctPlripOfficeNameAsync();

            if (!string.IsNullOrEmpty(GrmCode))
                feedback = await DatabaseEx.GetFeedbackLodgeByGrmCodeAsync(GrmCode);
            feedback ??= await NewFeedbackAsync();
        }

        /// <summary>
        /// A new record takes one location fix. With no fix, or when the lookup fails, the GPS
        /// fields stay empty and Details shows no GPS section.
        /// </summary>
        private static async Task<FeedbackLodge> NewFeedbackAsync()
        {
            var feedback = new FeedbackLodge();
            try
            {
                var location = await Geolocation.GetLocationAsync();
                if (location != null)
                {
                    feedback.Latitude = location.Latitude;
                    feedback.Longitude = location.Longitude;
                    feedback.Altitude = location.Altitude;
                    feedback.GpsDate = location.Timestamp.LocalDateTime;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Location unavailable: " + ex.Message);
            }
            return feedback;
        }

        private async Task LoadDocument(InputFileChangeEventArgs e)
        {
            (feedback!.DocumentFileName, feedback.DocumentBytes) = await ReadFileAsync(e.File);
        }

        private async Task LoadPhoto(InputFileChangeEventArgs e)
        {
            (feedback!.PhotoFileName, feedback.PhotoBytes) = await ReadFileAsync(e.File);
        }

        private static async Task<(string, byte[])> ReadFileAsync(IBrowserFile file)
        {
            using var stream = file.OpenReadStream(MaxFileSize);
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);
            return (file.Name, memory.ToArray());
        }

        /// <summary>
        /// Shaped like the status page's placeholder: grm-{office code}-{grievance type id}-{year}-
        /// {serial}, the serial a four-digit counter that lasts across sessions.
        /// </summary>
        private string NextGrmCode()
        {
            var serial = Preferences.Get("grm_serial", 0) + 1;
            Preferences.Set("grm_serial", serial);
            var typeId = grievanceTypes.First(t => t.GrievanceType == feedback!.GrievanceType).Id;
            return $"grm-{feedback!.OfficeCode}-{typeId}-{DateTime.Now.Year}-{serial:D4}";
        }

        private async Task Submit()
        {
            errorMessage = null;
            if (string.IsNullOrWhiteSpace(feedback!.GrievanceType) ||
                string.IsNullOrWhiteSpace(feedback.OfficeCode) ||
                string.IsNullOrWhiteSpace(feedback.Description))
            {
                errorMessage = "कृपया बिषयवस्तु, विवरण र कार्यालय भर्नुहोस्।";
                return;
            }

            isSaving = true;
            try
            {
                // A record read from the local table has its Id; a new one gets its code here.
                if (feedback.Id == 0)
                {
                    feedback.Uuid = Guid.NewGuid().ToString();
                    feedback.GrmCode = NextGrmCode();
                    await DatabaseEx.InsertFeedbackLodgeAsync(feedback);
                }
                else
                {
                    await DatabaseEx.UpdateFeedbackLodgeAsync(feedback);
                }

                var (success, message, filePath) = await ExportSvc.ExportDatabaseByDbNameAsync(feedback.GrmCode!);
                if (!success)
                {
                    errorMessage = message;
                    return;
                }

                // Emptied so the next export holds only its own grievance; Details reads the first row.
                await DatabaseEx.clearTable();

                bool share = await App.Current!.MainPage!.DisplayAlert("Success", $"गुनासो सफलतापूर्वक सुरक्षित भयो। दर्ता नम्बर: {feedback.GrmCode}", "Share", "OK");
                if (share)
                    await ExportSvc.ShareDatabaseAsync(filePath!);

                NavigationManager.NavigateTo("/grmList");
            }
            finally
            {
                isSaving = false;
            }
        }

        private async Task Cancel()
        {
            await DatabaseEx.clearTable();
            NavigationManager.NavigateTo("/");
        }
    }
}
