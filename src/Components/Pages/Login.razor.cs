/*
 * Renders the login card directly with RenderTreeBuilder: an EditForm bound to loginModel with
 * data-annotation validation, an email-or-username field, a password field with a show/hide
 * toggle, and a submit button. When the form is valid, HandleLoginSubmit passes the credentials to
 * UserValidationService. On success it stores login details in MAUI Preferences, shows a native
 * alert on the main thread and navigates home. On failure it sets loginError, which
 * BuildRenderTree shows under the form. The render methods read isProcessing, loginError and
 * IsPasswordVisible on every render, and the handlers change them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RuTIMS_GRM.Models;
using RuTIMS_GRM.Services;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
namespace RuTIMS_GRM.Components.Pages
{
    [Route("/login")]
    public class Login : ComponentBase
    {
        [Inject] private UserValidationService UserValidation { get; set; } = default!;
        [Inject] NavigationManager NavigationManager { get; set; } = default!;

        /// <summary>
        /// The single model the EditForm validates; both InputText components read and write its
        /// properties through ValueChanged, and their ValueExpression lambdas point at the same
        /// properties so validation messages attach to the right fields.
        /// </summary>
        private LoginModel loginModel = new LoginModel();
        /// <summary>
        /// An empty string hides the error paragraph; it is cleared at the start of each submit and
        /// set only when login fails.
        /// </summary>
        private string loginError = string.Empty;
        /// <summary>
        /// True while the validation call is running; it disables the submit button and swaps its
        /// label for a spinner.
        /// </summary>
        private bool isProcessing = false;

        private bool IsPasswordVisible = false;
        /// <summary>
        /// Drives the password input's type attribute, so "text" shows the password in plain text
        /// and "password" masks it.
        /// </summary>
        private string PasswordInputType => IsPasswordVisible ? "text" : "password";

        private const string LoginStyles = """
            <style>
                .auth-bg {
                    min-height: calc(100vh - 60px);
                    background-color: #f8f9fa;
                    display: flex;
                    align-items: center;
                    justify-content: center;
                }

                .otp-input {
                    letter-spacing: 0.4em;
                    font-size: 1.3rem;
                    text-align: center;
                    font-weight: 600;
                }

                .otp-timer {
                    font-size: 0.8rem;
                }
            </style>
            """;

        /// <summary>
        /// Sequence numbers are fixed literals at each call site so Blazor's diff can match frames
        /// between renders; the conditional error paragraph has its own numbers (15–18), so showing
        /// or hiding it does not shift the other frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, LoginStyles);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "auth-bg");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "card shadow-lg border-0 rounded-4 overflow-hidden");
            builder.AddAttribute(5, "style", "width: 420px;");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-body p-4");
            builder.AddAttribute(8, "style", "min-height: 420px;");
            builder.AddMarkupContent(9, "<h5 class=\"card-title text-center mb-1\">Welcome 👋</h5>");
            builder.AddMarkupContent(10, "<p class=\"text-center text-muted small mb-4\">Sign in to your account</p>");

            builder.OpenComponent<EditForm>(11);
            builder.AddComponentParameter(12, "Model", loginModel);
            // EditForm invokes this only when validation finds no errors; because the callback is
            // created with this component as its receiver, the component re-renders around the
            // handler's awaits.
            builder.AddComponentParameter(13, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleLoginSubmit));
            // The EditContext argument is ignored; the lambda returns BuildLoginForm, converted to
            // a RenderFragment, as the form body.
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildLoginForm));
            builder.CloseComponent();

            if (!string.IsNullOrEmpty(loginError))
            {
                builder.OpenElement(15, "p");
                builder.AddAttribute(16, "class", "text-danger small mt-2 text-center");
                builder.AddMarkupContent(17, "⚠\uFE0F ");
                builder.AddContent(18, loginError);
                builder.CloseElement();
            }

            // These three closes end card-body, the card and the auth-bg wrapper, in reverse order
            // of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the form body as its own fragment, so sequence numbers restart at 0; the gaps at
        /// 11–19 and 39–49 leave room for AddValidationMessage, which uses three consecutive
        /// numbers.
        /// </summary>
        private void BuildLoginForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "form-group mb-3");
            builder.AddMarkupContent(3, "<label for=\"loginEmail\"><b>Email Address/Username</b></label>");
            builder.OpenComponent<InputText>(4);
            builder.AddComponentParameter(5, "id", "loginEmail");
            builder.AddComponentParameter(6, "class", "form-control mt-1");
            builder.AddComponentParameter(7, "placeholder", "Enter your email or username");
            builder.AddComponentParameter(8, "Value", loginModel.Email);
            // Together with Value, this is the hand-written form of a two-way bind: each edit is
            // written back into loginModel.Email.
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => loginModel.Email = value));
            // InputText requires ValueExpression to identify the field for validation and throws
            // without it.
            builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => loginModel.Email));
            builder.CloseComponent();
            AddValidationMessage(builder, 11, () => loginModel.Email);
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "form-group mb-3");
            builder.AddMarkupContent(22, "<label for=\"loginPassword\"><b>Password</b></label>");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "input-group mt-1");
            builder.OpenComponent<InputText>(25);
            builder.AddComponentParameter(26, "id", "loginPassword");
            // Re-read on each render, so after a toggle the same input switches between masked and
            // plain text.
            builder.AddComponentParameter(27, "type", PasswordInputType);
            builder.AddComponentParameter(28, "class", "form-control");
            builder.AddComponentParameter(29, "placeholder", "Enter your password");
            builder.AddComponentParameter(30, "Value", loginModel.Password);
            builder.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => loginModel.Password = value));
            builder.AddComponentParameter(32, "ValueExpression", (Expression<Func<string>>)(() => loginModel.Password));
            builder.CloseComponent();
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "btn btn-outline-secondary");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
            // The icon shows the current state: eye-slash while the password is visible, eye while
            // it is masked.
            if (IsPasswordVisible)
            {
                builder.AddMarkupContent(37, "<i class=\"bi bi-eye-slash\"></i>");
            }
            else
            {
                builder.AddMarkupContent(38, "<i class=\"bi bi-eye\"></i>");
            }
            builder.CloseElement();
            builder.CloseElement();
            // Placed after the input-group div, so the message appears below the input and its
            // button, not between them.
            AddValidationMessage(builder, 39, () => loginModel.Password);
            builder.CloseElement();

            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "submit");
            builder.AddAttribute(52, "class", "btn btn-primary w-100");
            // Blazor omits the disabled attribute when the bound value is false, so the button is
            // clickable when not processing.
            builder.AddAttribute(53, "disabled", isProcessing);
            if (isProcessing)
            {
                builder.AddMarkupContent(54, "<span class=\"spinner-border spinner-border-sm me-2\" role=\"status\" aria-hidden=\"true\"></span>");
                builder.AddMarkupContent(55, "<span>Signing in...</span>");
            }
            else
            {
                builder.AddMarkupContent(56, "<span>Sign In</span>");
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence, sequence + 1 and sequence + 2; for example, a call with 11 takes 11, 12
        /// and 13, and a call with 39 takes 39, 40 and 41, so callers must leave that gap.
        /// </summary>
        private static void AddValidationMessage(RenderTreeBuilder builder, int sequence, Expression<Func<string>> field)
        {
            builder.OpenComponent<ValidationMessage<string>>(sequence);
            builder.AddComponentParameter(sequence + 1, "For", field);
            builder.AddComponentParameter(sequence + 2, "class", "text-danger small");
            builder.CloseComponent();
        }

        private void TogglePasswordVisibility()
        {
            IsPasswordVisible = !IsPasswordVisible;
        }

        /// <summary>
        /// Setting isProcessing before the first await lets the render Blazor performs when the
        /// handler yields show the spinner and disabled button while validation runs.
        /// </summary>
        private async Task HandleLoginSubmit()
        {
            isProcessing = true;
          
            loginError = string.Empty;
       
            var result = await UserValidation.ValidateUserAsync(loginModel.Email, loginModel.Password);

            // Both checks must pass: Success "1" with Message "login successful" matches, because
            // the comparison ignores case; Success "1" with any other message, or a null Message,
            // falls to the error branch.
            if (result.Success == "1" &&
            result.Message?.Equals("Login Successful", StringComparison.OrdinalIgnoreCase) == true)
            {
                // The flag, user type and entered email are stored in Preferences, so they persist
                // after this page is gone.
                Preferences.Set("user_flag", 1);
                Preferences.Set("user_type", result.UserType);
                Preferences.Set("email", loginModel.Email);

                // DisplayAlert must run on the UI thread; awaiting it means navigation waits until
                // the user dismisses the alert.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(
                        "Welcome",
                        $"Logged in as {loginModel.Email}",
                        "OK");
                });

                NavigationManager.NavigateTo("/", forceLoad: false);
                StateHasChanged();
            }
            else
            {
                // Every rejected login shows the same message, whatever the service returned.
                loginError = "Invalid email or password. Please try again.";
            }

            // Reached only if no step above throws; the render after the handler finishes restores
            // the Sign In label.
            isProcessing = false;
        }
    }
}
