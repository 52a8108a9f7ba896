/*
 * Renders a Blazor page where a citizen enters a registration code, looks up the matching
 * grievance record, and can then lodge a reminder or clarification against it. BuildRenderTree
 * shows one of two views depending on `submitted`: the lookup form or the result card.
 * HandleSubmit moves the page from the form to the result card. ResetForm moves it back. The
 * component subscribes to LoadingService's state event in OnInitialized and unsubscribes in
 * Dispose, so that the buttons' disabled state follows the shared busy flag. Both async handlers
 * wrap their service calls in Show/Hide, and Hide runs in a `finally` block.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RuTIMS_GRM.Services;
using System.Globalization;

namespace RuTIMS_GRM.Components.Pages
{
    [Route("/citizen-feedback/view_status")]
    public class CitizenFeedbackStatus : ComponentBase, IDisposable
    {
        [Inject] private LoadingService LoadingService { get; set; } = default!;
        [Inject] private FeedbackLodgeService FeedbackLodgeService { get; set; } = default!;

        /// <summary>
        /// Bound to the text input through the value/onchange pair. It holds the untrimmed text as
        /// typed, and the code is trimmed only when it is sent to the service.
        /// </summary>
        private string? grmCodeInput;
        /// <summary>
        /// Selects the view: false shows the lookup form, true shows the result card. It is set to
        /// true only after `result` has been assigned, so the result branch always has data.
        /// </summary>
        private bool submitted = false;
        /// <summary>
        /// Shown only inside the lookup form, so it is cleared whenever the form is submitted or
        /// reset.
        /// </summary>
        private string? errorMessage;
        /// <summary>
        /// Shown only on the result card, for the outcome of a reminder attempt, whether blocked,
        /// failed or successful.
        /// </summary>
        private string? reminderMessage;

        /// <summary>
        /// First record returned by the lookup. HandleLodgeReminder also updates its RemClarDate
        /// locally after a successful reminder.
        /// </summary>
        private FeedbackLodgeResult? result;

        /// <summary>
        /// Minimum whole calendar days between the reference date and today before a reminder is
        /// sent to the service.
        /// </summary>
        private const int MinDaysBetweenReminders = 7;

        /// <summary>
        /// Emitted as raw markup on every render. The class names defined here are the ones
        /// BuildRenderTree and GetStatusClass refer to.
        /// </summary>
        private const string PageStyles = """
            <style>
                .page {
                    background: #f5f6fa;
                    min-height: 100vh;
                    font-size: 14px;
                    padding-bottom: 10px;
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

                .info-bar {
                    background: #eff6ff;
                    border: 0.5px solid #bfdbfe;
                    border-radius: 8px;
                    padding: 10px 12px;
                    display: flex;
                    align-items: flex-start;
                    gap: 8px;
                    margin-bottom: 14px;
                    font-size: 12px;
                    color: #1d4ed8;
                    line-height: 1.5;
                }

                .warn-bar {
                    background: #fff7ed;
                    border: 0.5px solid #fed7aa;
                    border-radius: 8px;
                    padding: 10px 12px;
                    display: flex;
                    align-items: flex-start;
                    gap: 8px;
                    margin-bottom: 14px;
                    font-size: 12px;
                    color: #c2410c;
                    line-height: 1.5;
                }

                .error-bar {
                    background: #fef2f2;
                    border: 0.5px solid #fecaca;
                    border-radius: 8px;
                    padding: 10px 12px;
                    display: flex;
                    align-items: flex-start;
                    gap: 8px;
                    margin-bottom: 14px;
                    font-size: 12px;
                    color: #b91c1c;
                    line-height: 1.5;
                }

                .grm-section {
                    background: white;
                    border: 0.5px solid #e0e6f0;
                    border-radius: 12px;
                    padding: 14px;
                    margin-bottom: 12px;
                }

                .field {
                    margin-bottom: 12px;
                }

                    .field label {
                        font-size: 14px;
                        color: #666;
                        display: block;
                        margin-bottom: 5px;
                    }

                    .field input[type=text],
                    .field input[type=password] {
                        width: 100%;
                        border: 0.5px solid #c8d0de;
                        border-radius: 8px;
                        padding: 9px 10px;
                        font-size: 13px;
                        color: #1a2a4a;
                        background: white;
                        outline: none;
                        font-family: inherit;
                    }

                    .field label span.required {
                        color: #e53e3e;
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

                    .btn-submit:disabled {
                        opacity: 0.6;
                        cursor: not-allowed;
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

                .btn-cancel:disabled {
                    opacity: 0.5;
                    cursor: not-allowed;
                }

                /* Result card */
                .result-card {
                    background: white;
                    border: 0.5px solid #e0e6f0;
                    border-radius: 12px;
                    padding: 14px;
                    margin-bottom: 12px;
                }

                .status-badge {
                    padding: 4px 10px;
                    border-radius: 20px;
                    font-size: 11px;
                    font-weight: 600;
                }

                .status-pending {
                    background: #fff7ed;
                    color: #c2410c;
                }

                .status-resolved {
                    background: #f0fdf4;
                    color: #15803d;
                }

                .status-progress {
                    background: #eff6ff;
                    color: #1d4ed8;
                }
            </style>

            """;

        /// <summary>
        /// Inline styles shared by the result table rows. LabelCellStyle is interpolated into raw
        /// markup, while the other two are set as attributes.
        /// </summary>
        private const string LabelCellStyle = "padding:10px 8px; color:#888; font-weight:600; vertical-align:top;";
        private const string ValueCellStyle = "padding:10px 8px; color:#1a2a4a; vertical-align:top;";
        private const string RowStyle = "border-bottom:0.5px solid #f0f4f8;";

        /// <summary>
        /// Each sequence number is a fixed literal for its source position, which lets Blazor's
        /// diffing match frames between renders. The two branches use separate number ranges (8–35
        /// and 36–112). New frames need numbers that are unique within the method and do not shift
        /// the existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Comes before the page div, so the style block renders as a sibling of the page
            // rather than inside it.
            builder.AddMarkupContent(0, PageStyles);

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "padding-top: 60px;");
            builder.AddAttribute(3, "class", "page");
            // Static header markup. AddMarkupContent inserts it unescaped.
            builder.AddMarkupContent(4, "<div class=\"grm-header\"><h1>गुनासो निवारण व्यवस्थापन प्रणाली</h1>\n<p>Grievance Redressal Management System</p></div>\n");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "grm-body");
            builder.AddMarkupContent(7, "<div class=\"info-bar\"><i class=\"bi bi-info-circle\"></i>\n<span>तपाईको गुनासो/उजुरीको स्थिती थाहापाउन तल उल्लेखित विवरण भरेर पठाउनुहोस्</span></div>");

            // The form stays visible after a failed lookup so that errorMessage can be shown under
            // the input.
            if (!submitted)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "grm-section");

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "field");
                builder.AddMarkupContent(12, "<label style=\"font-weight: bold;\">दर्ता नम्बर <span class=\"required\">*</span></label>\n");
                builder.OpenElement(13, "input");
                builder.AddAttribute(14, "type", "text");
                builder.AddAttribute(15, "placeholder", "grm-XXXX-X-XXXX-0001");
                // This call and the next two line up with what `@bind` generates. The value is
                // formatted into the attribute, and the change binder writes it back to
                // grmCodeInput when the input's change event fires, not on every keystroke.
                builder.AddAttribute(16, "value", BindConverter.FormatValue(grmCodeInput, (CultureInfo?)null));
                builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, value => grmCodeInput = value, grmCodeInput, (CultureInfo?)null));
                // Tells the renderer that the onchange binder updates `value`, so user edits are
                // not overwritten by a stale attribute value during diffing.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // AddContent below HTML-encodes the message, unlike the surrounding
                // AddMarkupContent calls.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "error-bar");
                    builder.AddMarkupContent(20, "<i class=\"bi bi-exclamation-circle\"></i>\n");
                    builder.OpenElement(21, "span");
                    builder.AddContent(22, errorMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Closes the grm-section div. The button row renders outside the white section
                // box.
                builder.CloseElement();

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "btn-row");

                builder.OpenElement(25, "button");
                builder.AddAttribute(26, "class", "btn-submit");
                // An EventCallback created with `this` as the receiver re-renders the component
                // once HandleSubmit's task completes, so the new view appears without an explicit
                // StateHasChanged.
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
                // A boolean attribute: Blazor omits `disabled` when IsBusy is false and renders it
                // when true. This blocks repeat clicks while a lookup is running.
                builder.AddAttribute(28, "disabled", LoadingService.IsBusy);
                builder.AddMarkupContent(29, "<i class=\"bi bi-search\"></i> खोज्नुहोस्\n");
                builder.CloseElement();

                builder.AddMarkupContent(30, "\n");

                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "class", "btn-cancel");
                // Cancel here only clears the input and any error, because `submitted` is already
                // false in this branch.
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetForm));
                builder.AddAttribute(34, "disabled", LoadingService.IsBusy);
                builder.AddMarkupContent(35, "<i class=\"bi bi-x\"></i> Cancel\n");
                builder.CloseElement();

                builder.CloseElement();
            }
            else if (result != null)
            {
                // Reached whenever `submitted` is true, since HandleSubmit assigns `result` before
                // setting `submitted`.
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "result-card");

                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "style", "display:flex; align-items:center; gap:10px; margin-bottom:14px; padding-bottom:12px; border-bottom:0.5px solid #e0e6f0;");
                builder.AddMarkupContent(40, "<i class=\"bi bi-clipboard-check\" style=\"font-size:22px; color:#1a3a6b;\"></i>\n");
                builder.OpenElement(41, "div");
                builder.AddMarkupContent(42, "<div style=\"font-size:15px; font-weight:600; color:#1a2a4a; font-weight: bold\">गुनासोको विवरण</div>\n");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "style", "font-size:11px; color:#999;");
                builder.AddContent(45, result.GrmCode);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(46, "\n");

                builder.OpenElement(47, "table");
                builder.AddAttribute(48, "style", "width:100%; border-collapse:collapse; font-size:13px;");

                builder.OpenElement(49, "tr");
                builder.AddAttribute(50, "style", RowStyle);
                // The first label cell carries its own style with width:40%, and that fixes the
                // label column width for the whole table.
                builder.AddMarkupContent(51, "<td style=\"padding:10px 8px; color:#888; font-weight:600; width:40%; vertical-align:top;\">GRM Code</td>\n");
                builder.OpenElement(52, "td");
                builder.AddAttribute(53, "style", ValueCellStyle);
                builder.AddContent(54, result.GrmCode);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(55, "\n");

                builder.OpenElement(56, "tr");
                builder.AddAttribute(57, "style", RowStyle);
                builder.AddMarkupContent(58, $"<td style=\"{LabelCellStyle}\">Grievance</td>\n");
                builder.OpenElement(59, "td");
                builder.AddAttribute(60, "style", ValueCellStyle);
                builder.AddContent(61, result.Grievance);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(62, "\n");

                builder.OpenElement(63, "tr");
                builder.AddAttribute(64, "style", RowStyle);
                builder.AddMarkupContent(65, $"<td style=\"{LabelCellStyle}\">Description</td>\n");
                builder.OpenElement(66, "td");
                builder.AddAttribute(67, "style", ValueCellStyle);
                // A blank or whitespace description is shown as "-" so that the cell does not
                // collapse.
                builder.AddContent(68, string.IsNullOrWhiteSpace(result.GrievanceDesc) ? "-" : result.GrievanceDesc);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(69, "\n");

                builder.OpenElement(70, "tr");
                builder.AddAttribute(71, "style", RowStyle);
                builder.AddMarkupContent(72, $"<td style=\"{LabelCellStyle}\">Registered Date</td>\n");
                builder.OpenElement(73, "td");
                builder.AddAttribute(74, "style", ValueCellStyle);
                // FormatDate falls back to the raw string if parsing fails, so an unparseable date
                // is still displayed.
                builder.AddContent(75, FormatDate(result.RegisteredDate));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(76, "\n");

                builder.OpenElement(77, "tr");
                builder.AddAttribute(78, "style", RowStyle);
                builder.AddMarkupContent(79, $"<td style=\"{LabelCellStyle}\">Office Name</td>\n");
                builder.OpenElement(80, "td");
                builder.AddAttribute(81, "style", ValueCellStyle);
                builder.AddContent(82, result.OfficeName);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(83, "\n");

                builder.OpenElement(84, "tr");
                // Last row: it has no RowStyle, so no bottom border is drawn under the table.
                builder.AddMarkupContent(85, $"<td style=\"{LabelCellStyle}\">Current Status</td>\n");
                builder.OpenElement(86, "td");
                builder.AddAttribute(87, "style", ValueCellStyle);
                builder.OpenElement(88, "span");
                // GetStatusClass picks the colour class, while the badge text is the raw status,
                // shown with its original casing and spacing.
                builder.AddAttribute(89, "class", "status-badge " + GetStatusClass(result.Status));
                builder.AddContent(90, result.Status);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "grm-section");
                builder.AddAttribute(93, "style", "margin-top:12px;");
                builder.AddMarkupContent(94, "<div style=\"display:flex; justify-content:space-between; align-items:center; margin-bottom:12px;\"><span style=\"font-size:15px; font-weight:bold; color:#1a2a4a; \">Account Security</span></div>\n");
                builder.AddMarkupContent(95, "<div class=\"info-bar\" style=\"margin-bottom:12px;\"><i class=\"bi bi-info-circle\"></i>\n<span>You can send reminder and clarification.</span></div>");

                // A single warn-bar styled block covers both the blocked cases and the success
                // confirmation.
                if (!string.IsNullOrEmpty(reminderMessage))
                {
                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "warn-bar");
                    builder.AddMarkupContent(98, "<i class=\"bi bi-exclamation-triangle\"></i>\n");
                    builder.OpenElement(99, "span");
                    builder.AddContent(100, reminderMessage);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(101, "button");
                builder.AddAttribute(102, "class", "btn-cancel");
                builder.AddAttribute(103, "style", "width:100%; font-size:13px; font-weight: bold");
                // Disabled while busy, so a second tap cannot start another date check and service
                // call while one is in progress.
                builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLodgeReminder));
                builder.AddAttribute(105, "disabled", LoadingService.IsBusy);
                builder.AddMarkupContent(106, "<i class=\"bi bi-bell-fill\"></i> LODGE REMINDER / CLARIFICATION\n");
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(107, "button");
                builder.AddAttribute(108, "class", "btn-cancel");
                builder.AddAttribute(109, "style", "width:100%; margin-top:8px; font-weight: bold;");
                // ResetForm clears `result` and `submitted` together, which returns the page to an
                // empty lookup form.
                builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetForm));
                builder.AddAttribute(111, "disabled", LoadingService.IsBusy);
                builder.AddMarkupContent(112, "<i class=\"bi bi-arrow-left\"></i> फिर्ता जानुहोस्\n");
                builder.CloseElement();
            }

            // Closes grm-body and then the outer page div. Both are opened in every render,
            // whichever branch ran.
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Subscribed once per component instance. It must be balanced by the removal in
            // Dispose.
            LoadingService.OnStateChanged += HandleLoadingStateChanged;
        }

        private void HandleLoadingStateChanged()
        {
            // InvokeAsync dispatches the re-render to the renderer's synchronization context,
            // because the event may be raised from another thread. The returned task is discarded.
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The order of steps is: clear both messages, validate, show the loader, fetch, then
        /// switch views. If the input is blank, the method returns before Show, so the busy state
        /// is never entered.
        /// </summary>
        private async Task HandleSubmit()
        {
            errorMessage = null;
            reminderMessage = null;

            if (string.IsNullOrWhiteSpace(grmCodeInput))
            {
                errorMessage = "कृपया दर्ता नम्बर भर्नुहोस्।";
                return;
            }

            // Sets the shared busy flag. Through OnStateChanged this re-renders the page with the
            // buttons disabled.
            LoadingService.Show("खोजी हुँदैछ...");

            try
            {
                var data = await FeedbackLodgeService.FetchFeedbackLodgeAsync(grmCodeInput.Trim());

                // A null result and an empty list are handled the same way. The form stays visible
                // with a not-found message.
                if (data == null || data.Count == 0)
                {
                    errorMessage = "कुनै डाटा फेला परेन। कृपया दर्ता नम्बर जाँच गर्नुहोस्।";
                    return;
                }

                // Only the first record is used, even if the service returns several for the code.
                result = data[0];
                submitted = true;
            }
            finally
            {
                // Runs on the early `return` inside the `try` block as well, so the loader is
                // cleared after both not-found and success.
                LoadingService.Hide();
            }
        }

        /// <summary>
        /// Enforces the waiting period on the client before calling the service. When the period
        /// has not passed, the service is never called.
        /// </summary>
        private async Task HandleLodgeReminder()
        {
            // Guards against a click arriving after ResetForm has cleared `result`.
            if (result == null) return;
            reminderMessage = null;

            LoadingService.Show("जाँच गरिँदैछ...");

            try
            {
                // Uses the last reminder date when there is one, otherwise the registration date.
                // If both are blank, TryParse fails and the unreadable-date message is shown.
                var raw = !string.IsNullOrWhiteSpace(result.RemClarDate) ? result.RemClarDate : result.RegisteredDate;

                // Parsed with the current culture, the same way FormatDate parses dates.
                if (!DateTime.TryParse(raw, out var compareDate))
                {
                    reminderMessage = "मिति पढ्न सकिएन। कृपया पुन: प्रयास गर्नुहोस्।";
                    return;
                }

                // The comparison uses calendar dates only, so the time of day is ignored. For
                // example, a compare date three days before today gives daysSince = 3.
                var daysSince = (DateTime.Now.Date - compareDate.Date).Days;

                if (daysSince < MinDaysBetweenReminders)
                {
                    // Continuing the example: 7 − 3 = 4 days remaining. A compare date in the
                    // future makes daysSince negative, which gives more than 7 days remaining.
                    var daysRemaining = MinDaysBetweenReminders - daysSince;
                    reminderMessage = $"तपाईंले स्मरण/स्पष्टीकरण पठाउनुअघि कम्तिमा {MinDaysBetweenReminders} दिन पर्खनुपर्छ। कृपया {daysRemaining} दिन पछि पुन: प्रयास गर्नुहोस्।";
                    return;
                }

                // A false return leaves RemClarDate unchanged, so the user can retry straight
                // away.
                if (!await FeedbackLodgeService.LodgeReminderAsync(result.GrmCode))
                {
                    reminderMessage = "स्मरण/स्पष्टीकरण पठाउन सकिएन। कृपया पुन: प्रयास गर्नुहोस्।";
                    return;
                }

                // Taken as the last reminder date, so the 7-day rule holds for the next tap.
                result.RemClarDate = DateTime.Now.ToString("s");
                // The "s" format written above is the sortable ISO form, which TryParse reads back
                // on the next attempt.
                reminderMessage = "तपाईंको स्मरण/स्पष्टीकरण सफलतापूर्वक पेश गरियो।";
                return;
            }
            finally
            {
                LoadingService.Hide();
            }
        }

        /// <summary>
        /// Clears every piece of view state. This shows an empty lookup form whichever branch
        /// called it.
        /// </summary>
        private void ResetForm()
        {
            grmCodeInput = null;
            submitted = false;
            result = null;
            errorMessage = null;
            reminderMessage = null;
        }

        /// <summary>
        /// Returns "-" for blank input and the input unchanged when it cannot be parsed, so the
        /// caller always gets something to display.
        /// </summary>
        private static string FormatDate(string? dateStr)
        {
            if (string.IsNullOrWhiteSpace(dateStr)) return "-";
            if (!DateTime.TryParse(dateStr, out var dt)) return dateStr;

            // No leading zeros on month/day, always 4-digit year: 4/22/2026
            return dt.ToString("M/d/yyyy");
        }

        /// <summary>
        /// Trims and lower-cases before matching, so " Resolved " gives status-resolved and "In
        /// Progress" gives status-progress. Blank or unrecognised values, such as "Closed", fall
        /// back to status-pending.
        /// </summary>
        private static string GetStatusClass(string? status)
        {
            if (string.IsNullOrWhiteSpace(status)) return "status-pending";

            return status.Trim().ToLowerInvariant() switch
            {
                "resolved" => "status-resolved",
                "in progress" or "progress" => "status-progress",
                _ => "status-pending"
            };
        }

        /// <summary>
        /// Removes the handler added in OnInitialized, so the service's event no longer calls into
        /// this component after it leaves the page.
        /// </summary>
        public void Dispose()
        {
            LoadingService.OnStateChanged -= HandleLoadingStateChanged;
        }
    }
}
