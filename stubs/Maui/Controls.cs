// Stands in for .NET MAUI on this machine: the application, its page, alerts and the BlazorWebView.
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.JSInterop;

namespace Microsoft.Maui.Controls
{
    public class Application
    {
        public Application() => Current = this;

        public static Application? Current { get; private set; }

        public Page? MainPage { get; set; }
    }

    public class Page
    {
        /// <summary>
        /// Shown with alert() in the browser page whose event is being handled, and written to
        /// standard output.
        /// </summary>
        public async Task DisplayAlert(string title, string message, string cancel)
        {
            Console.WriteLine($"[Alert] {title}: {message} [{cancel}]");
            if (AlertCircuitHandler.Current.Value is { } js)
                await js.InvokeVoidAsync("alert", $"{title}\n\n{message}");
        }

        /// <summary>
        /// Asked with confirm() in the browser page; with no page connected it answers with the
        /// accept button.
        /// </summary>
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            Console.WriteLine($"[Alert] {title}: {message} [{accept}/{cancel}]");
            if (AlertCircuitHandler.Current.Value is { } js)
                return await js.InvokeAsync<bool>("confirm", $"{title}\n\n{message}\n\nOK: {accept}    Cancel: {cancel}");
            return true;
        }
    }

    public class ContentPage : Page
    {
        public object? Content { get; set; }
    }

    /// <summary>
    /// Keeps the JavaScript runtime of the browser page whose event is being handled, so an alert
    /// raised while handling it is shown there.
    /// </summary>
    internal sealed class AlertCircuitHandler(IJSRuntime js) : CircuitHandler
    {
        internal static readonly AsyncLocal<IJSRuntime?> Current = new();

        public override Func<CircuitInboundActivityContext, Task> CreateInboundActivityHandler(
            Func<CircuitInboundActivityContext, Task> next) => context =>
        {
            Current.Value = js;
            return next(context);
        };
    }
}

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class RootComponent
    {
        public string? Selector { get; set; }
        public Type? ComponentType { get; set; }
    }

    public class BlazorWebView
    {
        public string? HostPage { get; set; }
        public List<RootComponent> RootComponents { get; } = new();
    }
}
