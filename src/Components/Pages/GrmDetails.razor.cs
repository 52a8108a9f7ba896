/*
 * Shows the single grievance record held in an exported SQLite file whose path arrives in the
 * query string, and offers going back, deleting the file, re-importing it for editing, or
 * uploading it. OnInitializedAsync opens the file, reads the first FeedbackLodge row into fbl,
 * derives isAlreadyUploaded from its IsSynced flag and clears isLoading. BuildRenderTree then
 * picks a spinner, a no-data panel or the detail view from those fields. The button handlers all
 * act on the same FilePath: EditObs hands it to ExternalDatabaseService before opening the lodge
 * form, DeleteObs removes it from disk, and UploadObs sends it through UploadService and then
 * writes IsSynced back into the same file. A shared LoadingService drives a busy overlay that can
 * appear on top of any of the three states.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RuTIMS_GRM.Data;
using RuTIMS_GRM.Services;
using SQLite;
using System.IO;
using System.Threading.Tasks;

namespace RuTIMS_GRM.Components.Pages
{
    /// <summary>
    /// The page answers at /grmDetails and takes the exported file's path from the FilePath query
    /// parameter.
    /// </summary>
    [Route("/grmDetails")]
    public class GrmDetails : ComponentBase
    {
        /// <summary>
        /// The stylesheet is emitted as raw markup at the top of each render, so its rules are not
        /// scoped to this component and apply to any matching element in the document while the
        /// page is shown; the spin keyframes at its end animate the loading-spinner class used both
        /// by the initial spinner and by the busy overlay.
        /// </summary>
        private const string PageStyle = @"<style>
    .page {
        background: #f5f6fa;
        min-height: 100vh;
        font-size: 14px;
        padding-bottom: 20px;
        margin: 0;
        width: 100%;
    }

    .grm-header {
        background: #f4f6fb;
        border: 1px solid #e0e6f0;
        border-radius: 12px;
        padding: 1rem 1.25rem;
        display: flex;
        flex-direction: column;
        align-items: center;
    }

    .grm-header h1 {
        font-size: 17px;
        font-weight: 600;
        margin: 0 0 2px;
        color: #1a2a4a;
    }

    .grm-header p {
        font-size: 12px;
        opacity: 0.75;
        margin: 0;
    }

    .grm-body {
        padding: 12px;
    }

    .grm-section {
        background: white;
        border: 0.5px solid #e0e6f0;
        border-radius: 12px;
        padding: 14px;
        margin-bottom: 12px;
    }

    .section-head {
        display: flex;
        align-items: center;
        gap: 10px;
        margin-bottom: 14px;
    }

    .section-num {
        width: 28px;
        height: 28px;
        border-radius: 50%;
        background: #1a3a6b;
        color: white;
        font-size: 13px;
        font-weight: 500;
        display: flex;
        align-items: center;
        justify-content: center;
        flex-shrink: 0;
    }

    .section-title {
        font-size: 14px;
        font-weight: 600;
        color: #1a2a4a;
    }

    .detail-table {
        width: 100%;
        border-collapse: collapse;
        font-size: 13px;
    }

    .detail-table tr {
        border-bottom: 0.5px solid #f0f4f8;
    }

        .detail-table tr:last-child {
            border-bottom: none;
        }

    .detail-table td {
        padding: 9px 4px;
        vertical-align: top;
    }

    .detail-label {
        color: #888;
        font-weight: 600;
        width: 42%;
    }

    .detail-value {
        color: #1a2a4a;
        font-weight: 400;
    }

    .file-badge {
        background: #eff6ff;
        border: 0.5px solid #bfdbfe;
        border-radius: 8px;
        padding: 8px 12px;
        display: flex;
        align-items: center;
        gap: 8px;
        font-size: 12px;
        color: #1d4ed8;
    }

    .grm-code-box {
        background: #f4f6fb;
        border: 0.5px solid #e0e6f0;
        border-radius: 8px;
        padding: 10px 12px;
        margin-bottom: 8px;
    }

    .grm-code-label {
        font-size: 11px;
        color: #999;
        margin: 0 0 2px;
    }

    .grm-code-value {
        font-size: 15px;
        font-weight: 700;
        color: #1a3a6b;
        letter-spacing: 0.5px;
        margin: 0;
    }

    .grm-code-hint {
        font-size: 11px;
        color: #aaa;
        margin: 4px 0 0;
    }

    .synced-badge {
        display: inline-flex;
        align-items: center;
        gap: 4px;
        padding: 3px 10px;
        border-radius: 20px;
        font-size: 11px;
        font-weight: 600;
    }

    .badge-synced {
        background: #f0fdf4;
        color: #15803d;
    }

    .badge-unsynced {
        background: #fff7ed;
        color: #c2410c;
    }

    .photo-preview {
        width: 100%;
        max-height: 200px;
        object-fit: cover;
        border-radius: 8px;
        margin-top: 8px;
    }

    .btn-row {
        display: grid;
        grid-template-columns: 1fr 1fr;
        gap: 10px;
        margin-top: 4px;
    }

    .btn-submit {
        background: #24896A;
        color: white;
        border: none;
        border-radius: 8px;
        padding: 12px;
        font-size: 14px;
        font-weight: 500;
        cursor: pointer;
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 6px;
    }

    .btn-cancel {
        background: white;
        color: #666;
        border: 0.5px solid #c8d0de;
        border-radius: 8px;
        padding: 12px;
        font-size: 14px;
        cursor: pointer;
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 6px;
    }

    .btn-danger {
        background: #c62828;
        color: white;
        border: none;
        border-radius: 8px;
        padding: 12px;
        font-size: 14px;
        font-weight: 500;
        cursor: pointer;
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 6px;
    }

    .btn-primary {
        background: #1a3a6b;
        color: white;
        border: none;
        border-radius: 8px;
        padding: 12px;
        font-size: 14px;
        font-weight: 500;
        cursor: pointer;
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 6px;
    }

    .loading-overlay {
        position: fixed;
        inset: 0;
        background: rgba(0,0,0,0.45);
        z-index: 9999;
        display: flex;
        align-items: center;
        justify-content: center;
    }

    .loading-box {
        background: white;
        border-radius: 12px;
        padding: 24px 32px;
        text-align: center;
        min-width: 200px;
    }

    .loading-msg {
        font-size: 15px;
        color: #333;
        margin-bottom: 16px;
    }

    .loading-spinner {
        width: 36px;
        height: 36px;
        border: 4px solid #e0e0e0;
        border-top-color: #1a3a6b;
        border-radius: 50%;
        animation: spin 0.8s linear infinite;
        margin: 0 auto;
    }

    @keyframes spin {
        to {
            transform: rotate(360deg);
        }
    }
</style>

";

        /// <summary>
        /// Bound from the query string of the page URL; it is the on-disk path of the exported
        /// database, and the loader and every button handler read and act on this same path.
        /// </summary>
        [Parameter] [SupplyParameterFromQuery] public string FilePath { get; set; }
        [Inject] private ExternalDatabaseService DatabaseEx { get; set; }
        [Inject] private UploadService UploadSvc { get; set; }
        /// <summary>
        /// UploadObs brackets the upload with Show and Hide, and BuildRenderTree reads IsBusy and
        /// BusyMessage from this service to draw the overlay.
        /// </summary>
        [Inject] private LoadingService LoadingService { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private ExportService ExportService { get; set; }
        /// <summary>
        /// Starts true so that a render which happens before OnInitializedAsync finishes its awaits
        /// shows the spinner rather than the no-data panel.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Holds only the file name part of FilePath, e.g. a path ending in exports/grm_01.db shows
        /// grm_01.db in the badge.
        /// </summary>
        private string selectedFileName = string.Empty;
        /// <summary>
        /// The one record read from the file; it stays null when the path is empty, the file does
        /// not exist or the table has no rows, and that null selects the no-data panel.
        /// </summary>
        private FeedbackLodge fbl;
        /// <summary>
        /// Copied from fbl.IsSynced at load and set to true after a successful upload; it disables
        /// and dims the Edit and Upload buttons, while the sync badge reads fbl.IsSynced directly.
        /// </summary>
        private bool isAlreadyUploaded = false;

        /// <summary>
        /// Builds the page by hand; the integer passed to every builder call is a sequence number
        /// Blazor uses to match nodes between renders, so each call site keeps a fixed number
        /// unique within this method, and any added call needs a number not already used here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, PageStyle);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "padding-top: 60px;");
            builder.AddAttribute(3, "class", "page");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "grm-body");

            // The three states are tested in order: still loading, loaded with no record, loaded
            // with a record; isLoading comes first so a null fbl during loading never shows the
            // no-data panel.
            if (isLoading)
            {
                // The spinner here reuses the loading-spinner class from PageStyle, with its
                // margin overridden inline.
                builder.AddMarkupContent(6, "<div style=\"text-align:center; color:#aaa; margin-top:40px;\"><div class=\"loading-spinner\" style=\"margin:0 auto 12px;\"></div>\n<p>Loading...</p></div>");
            }
            else if (fbl == null)
            {
                // Reached when FilePath was empty, the file did not exist, or the FeedbackLodge
                // table held no rows.
                builder.AddMarkupContent(7, "<div class=\"grm-section\" style=\"text-align:center; padding:32px;\"><i class=\"bi bi-exclamation-circle\" style=\"font-size:32px; color:#aaa;\"></i>\n<p style=\"color:#aaa; margin-top:10px;\">कुनै डाटा फेला परेन।</p></div>");
            }
            else
            {
                // file name and sync state
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "file-badge");
                builder.AddAttribute(10, "style", "margin-bottom:12px;");
                builder.AddMarkupContent(11, "<i class=\"bi bi-database\"></i>\n");
                builder.OpenElement(12, "span");
                builder.AddContent(13, selectedFileName);
                builder.CloseElement();
                builder.AddMarkupContent(14, "\n");
                builder.OpenElement(15, "span");
                // The badge style, icon and label all follow fbl.IsSynced: true gives
                // badge-synced, bi-check-circle and Synced; false gives badge-unsynced, bi-clock
                // and Pending.
                builder.AddAttribute(16, "class", "synced-badge " + (fbl.IsSynced ? "badge-synced" : "badge-unsynced"));
                builder.AddAttribute(17, "style", "margin-left:auto;");
                builder.OpenElement(18, "i");
                builder.AddAttribute(19, "class", "bi " + (fbl.IsSynced ? "bi-check-circle" : "bi-clock"));
                builder.CloseElement();
                builder.AddMarkupContent(20, "\n");
                builder.AddContent(21, fbl.IsSynced ? "Synced" : "Pending");
                builder.CloseElement();
                builder.CloseElement();

                // reference code
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "grm-code-box");
                builder.AddMarkupContent(24, "<p class=\"grm-code-label\" style=\"font-weight:bold;\">Reference Code:</p>\n");
                builder.OpenElement(25, "p");
                builder.AddAttribute(26, "class", "grm-code-value");
                // This is the same GrmCode value that EditObs escapes and passes on to the lodge
                // form.
                builder.AddContent(27, fbl.GrmCode);
                builder.CloseElement();
                builder.AddMarkupContent(28, "\n");
                builder.AddMarkupContent(29, "<p class=\"grm-code-hint\" style=\"font-weight:bold; color:blue;\">गुनासोको स्थिती थाहा पाउन यो कोड प्रयोग गर्नुहोस्।</p>");
                builder.CloseElement();

                // grievance details
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "grm-section");
                // The section heading badges are fixed markup rather than computed, which is why
                // the optional GPS section below carries its own GPS label instead of a following
                // number.
                builder.AddMarkupContent(32, "<div class=\"section-head\"><div class=\"section-num\">१</div>\n<div class=\"section-title\">गुनासोको विवरण</div></div>\n");
                builder.OpenElement(33, "table");
                builder.AddAttribute(34, "class", "detail-table");
                builder.OpenElement(35, "tr");
                builder.AddMarkupContent(36, "<td class=\"detail-label\">बिषयवस्तु</td>\n");
                builder.OpenElement(37, "td");
                builder.AddAttribute(38, "class", "detail-value");
                builder.AddContent(39, fbl.GrievanceType);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(40, "\n");
                builder.OpenElement(41, "tr");
                builder.AddMarkupContent(42, "<td class=\"detail-label\">विवरण</td>\n");
                builder.OpenElement(43, "td");
                builder.AddAttribute(44, "class", "detail-value");
                builder.AddContent(45, fbl.Description);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // office details
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "grm-section");
                builder.AddMarkupContent(48, "<div class=\"section-head\"><div class=\"section-num\">२</div>\n<div class=\"section-title\">कार्यालयको विवरण</div></div>\n");
                builder.OpenElement(49, "table");
                builder.AddAttribute(50, "class", "detail-table");
                builder.OpenElement(51, "tr");
                builder.AddMarkupContent(52, "<td class=\"detail-label\">कार्यालय Code</td>\n");
                builder.OpenElement(53, "td");
                builder.AddAttribute(54, "class", "detail-value");
                builder.AddContent(55, fbl.OfficeCode);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // GPS details
                if (fbl.Latitude.HasValue)
                {
                    // The GPS section appears only when Latitude has a value; Longitude, Altitude
                    // and GpsDate are each handled separately, so any of them can still be null
                    // inside it.
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "grm-section");
                    builder.AddMarkupContent(58, "<div class=\"section-head\"><div class=\"section-num\" style=\"font-size:11px;\">GPS</div>\n<div class=\"section-title\">GPS स्थान विवरण</div></div>\n");
                    builder.OpenElement(59, "table");
                    builder.AddAttribute(60, "class", "detail-table");

                    builder.OpenElement(61, "tr");
                    builder.AddMarkupContent(62, "<td class=\"detail-label\">Latitude</td>\n");
                    builder.OpenElement(63, "td");
                    builder.AddAttribute(64, "class", "detail-value");
                    // F6 keeps six decimals, e.g. 27.7 prints as 27.700000; the decimal separator
                    // follows the current culture.
                    builder.AddContent(65, fbl.Latitude?.ToString("F6"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(66, "\n");

                    builder.OpenElement(67, "tr");
                    builder.AddMarkupContent(68, "<td class=\"detail-label\">Longitude</td>\n");
                    builder.OpenElement(69, "td");
                    builder.AddAttribute(70, "class", "detail-value");
                    // A null Longitude yields null content and leaves the cell empty.
                    builder.AddContent(71, fbl.Longitude?.ToString("F6"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(72, "\n");

                    builder.OpenElement(73, "tr");
                    builder.AddMarkupContent(74, "<td class=\"detail-label\">Altitude</td>\n");
                    builder.OpenElement(75, "td");
                    builder.AddAttribute(76, "class", "detail-value");
                    // F1 rounds to one decimal, e.g. 1337.46 becomes 1337.5; a null altitude shows
                    // N/A, and the unit text on the next call is appended after either value.
                    builder.AddContent(77, fbl.Altitude?.ToString("F1") ?? "N/A");
                    builder.AddContent(78, " m");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(79, "\n");

                    builder.OpenElement(80, "tr");
                    builder.AddMarkupContent(81, "<td class=\"detail-label\">मिति/समय</td>\n");
                    builder.OpenElement(82, "td");
                    builder.AddAttribute(83, "class", "detail-value");
                    // A null GpsDate leaves the cell empty, since the null-conditional yields null
                    // content.
                    builder.AddContent(84, fbl.GpsDate?.ToString("yyyy-MM-dd HH:mm:ss"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }

                // back / delete
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "btn-row");
                builder.OpenElement(87, "button");
                builder.AddAttribute(88, "class", "btn-cancel");
                // Creating each callback with this as receiver makes Blazor re-render the
                // component after the handler runs, which is how changes such as isAlreadyUploaded
                // reach the screen.
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                builder.AddMarkupContent(90, "<i class=\"bi bi-arrow-left\"></i> फिर्ता\n");
                builder.CloseElement();
                builder.AddMarkupContent(91, "\n");
                builder.OpenElement(92, "button");
                builder.AddAttribute(93, "class", "btn-danger");
                builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteObs));
                builder.AddMarkupContent(95, "<i class=\"bi bi-trash\"></i> Delete\n");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(96, "\n");

                // edit / upload
                string lockedStyle = isAlreadyUploaded ? "opacity:0.4; cursor:not-allowed;" : "";
                // Once uploaded, Edit and Upload are both disabled and dimmed through lockedStyle;
                // Blazor omits the disabled attribute when the bool is false, so unsynced records
                // keep both buttons active.
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "btn-row");
                builder.AddAttribute(99, "style", "margin-top:10px;");
                builder.OpenElement(100, "button");
                builder.AddAttribute(101, "class", "btn-cancel");
                builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditObs));
                builder.AddAttribute(103, "disabled", isAlreadyUploaded);
                builder.AddAttribute(104, "style", lockedStyle);
                builder.AddMarkupContent(105, "<i class=\"bi bi-pencil\"></i> Edit\n");
                builder.CloseElement();
                builder.AddMarkupContent(106, "\n");
                builder.OpenElement(107, "button");
                builder.AddAttribute(108, "class", "btn-primary");
                builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UploadObs));
                builder.AddAttribute(110, "disabled", isAlreadyUploaded);
                builder.AddAttribute(111, "style", lockedStyle);
                builder.AddMarkupContent(112, "<i class=\"bi bi-cloud-upload\"></i> Upload\n");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Drawn after, and outside, the three state branches so the fixed full-screen overlay
            // can cover any state while LoadingService reports busy.
            if (LoadingService.IsBusy)
            {
                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "loading-overlay");
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "class", "loading-box");
                builder.OpenElement(117, "p");
                builder.AddAttribute(118, "class", "loading-msg");
                builder.AddContent(119, LoadingService.BusyMessage);
                builder.CloseElement();
                builder.AddMarkupContent(120, "\n<div class=\"loading-spinner\"></div>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes grm-body and then the page div opened at the top, in that order.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs once when the component is first initialized, filling fbl, selectedFileName and
        /// isAlreadyUploaded before clearing isLoading.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The early exit also clears isLoading, so an empty path or missing file moves
            // straight to the no-data panel without opening anything.
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath)) { isLoading = false; return; }
            selectedFileName = Path.GetFileName(FilePath);

            // The connection is opened on the exported file itself and closed in finally, so it is
            // released even if the read throws.
            var db = new SQLiteAsyncConnection(FilePath);
            try
            {
                // Only the first row is read: a file with several FeedbackLodge rows shows just
                // that one, and an empty table gives null.
                fbl = await db.Table<FeedbackLodge>().FirstOrDefaultAsync();
                // A null record counts as not uploaded.
                isAlreadyUploaded = fbl?.IsSynced ?? false;
            }
            finally { await db.CloseAsync(); }
            // Reached only after the read and the close have both completed without throwing.
            isLoading = false;
        }
        /// <summary>
        /// Returns to the root route without forcing a full reload and without replacing the
        /// current history entry.
        /// </summary>
        private void GoBack() { Navigation.NavigateTo("/", false, false); }
        private async Task EditObs()
        {
            // The import runs before the null check below, so it happens even when no record was
            // loaded; on failure the returned error text is shown and navigation is skipped.
            var (success, error) = await DatabaseEx.ImportExportedDbAsync(FilePath);
            if (!success) { await App.Current.MainPage.DisplayAlert("Error", error, "OK"); return; }
            if (fbl == null) return;
            // Escaped so that characters such as &, = or spaces in the code cannot break the query
            // string of the lodge URL.
            string grmCode = Uri.EscapeDataString(fbl.GrmCode);
            Navigation.NavigateTo($"/citizen-feedback/lodge?GrmCode={grmCode}", false, false);
        }

        private async Task DeleteObs()
        {
            // The alert returns true only for Yes, so choosing Cancel leaves the file untouched
            // and stays on this page.
            bool confirm = await App.Current.MainPage.DisplayAlert("Delete", "के तपाईं यो export मेटाउन चाहनुहुन्छ?", "Yes", "Cancel");
            if (!confirm) return;
            // The handler touches nothing but the file at FilePath and then moves to the list
            // page.
            if (File.Exists(FilePath)) File.Delete(FilePath);
            Navigation.NavigateTo("/grmList", false, false);
        }

        /// <summary>
        /// Uploads the file first and only then marks the record synced, so a failed or throwing
        /// upload leaves IsSynced false and the Upload button usable for another try.
        /// </summary>
        private async Task UploadObs()
        {
            if (fbl == null || string.IsNullOrEmpty(FilePath)) return;
            // Shown before the try so that the finally Hide covers every later exit, including the
            // early return after a failed upload; the overlay becomes visible once the handler
            // first yields at the upload await and Blazor re-renders.
            LoadingService.Show("अपलोड हुँदैछ...");
            try
            {
                var (success, error) = await UploadSvc.UploadFileAsync(FilePath);
                if (!success) { await App.Current.MainPage.DisplayAlert("Upload Failed", error, "OK"); return; }
                // A second connection to the same file writes the flag back, with sqlite-net
                // matching the row by its primary key, so a later load of this file shows Synced
                // and disables Edit and Upload.
                var db = new SQLiteAsyncConnection(FilePath);
                fbl.IsSynced = true; await db.UpdateAsync(fbl); await db.CloseAsync();
                // Set alongside fbl.IsSynced so the badge and the buttons agree if the page
                // re-renders while the success alert is open.
                isAlreadyUploaded = true;
                await App.Current.MainPage.DisplayAlert("Success", "गुनासो सफलतापूर्वक अपलोड भयो।", "OK");
                Navigation.NavigateTo("/grmList", false, false);
            }
            catch (Exception ex) { await App.Current.MainPage.DisplayAlert("Error", $"Upload error: {ex.Message}", "OK"); }
            finally { LoadingService.Hide(); }
        }
    }
}
