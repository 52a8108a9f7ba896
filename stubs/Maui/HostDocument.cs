// Stands in for .NET MAUI on this machine: writes the BlazorWebView's host page for a browser.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Microsoft.Maui.Hosting;

/// <summary>
/// The host page with each root component, interactive on the server, in place of its selector's
/// content, and blazor.web.js in place of blazor.webview.js.
/// </summary>
public class HostDocument : ComponentBase
{
    internal static BlazorWebView? WebView;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var html = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, WebView!.HostPage!))
            .Replace("<script src=\"_framework/blazor.webview.js\" autostart=\"false\"></script>",
                     "<script src=\"_framework/blazor.web.js\"></script>");

        foreach (var root in WebView.RootComponents)
        {
            var tag = html.IndexOf($"id=\"{root.Selector!.TrimStart('#')}\"", StringComparison.Ordinal);
            var start = html.IndexOf('>', tag) + 1;
            var end = html.IndexOf("</", start, StringComparison.Ordinal);
            builder.AddMarkupContent(0, html[..start]);
            builder.OpenComponent(1, root.ComponentType!);
            builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
            builder.CloseComponent();
            html = html[end..];
        }
        builder.AddMarkupContent(2, html);
    }
}
