// Stands in for .NET MAUI on this machine: the app builder, and the BlazorWebView shown through
// ASP.NET Core Blazor Server in a browser.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Components.Server.Circuits;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting
{
    public class MauiAppBuilder
    {
        internal readonly WebApplicationBuilder Web =
            WebApplication.CreateBuilder(Environment.GetCommandLineArgs().Skip(1).ToArray());

        internal MauiAppBuilder()
        {
            Web.WebHost.UseStaticWebAssets();
            // Keeps the alerts and shares written to standard output readable.
            Web.Logging.SetMinimumLevel(LogLevel.Warning);
        }

        public IServiceCollection Services => Web.Services;

        public MauiApp Build() => new(Web.Build());
    }

    public class MauiApp
    {
        private readonly WebApplication _web;

        internal MauiApp(WebApplication web) => _web = web;

        public IServiceProvider Services => _web.Services;

        public static MauiAppBuilder CreateBuilder() => new();

        /// <summary>
        /// Serves the main page's BlazorWebView: its host page's folder as static files, and its
        /// root component as an interactive server component in that page.
        /// </summary>
        public void Run()
        {
            var page = _web.Services.GetRequiredService<Application>().MainPage as ContentPage;
            var webView = (BlazorWebView)page!.Content!;
            HostDocument.WebView = webView;
            var hostFolder = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, webView.HostPage!))!;

            _web.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(hostFolder) });
            _web.UseAntiforgery();
            _web.MapStaticAssets();
            _web.MapRazorComponents<HostDocument>()
                .AddInteractiveServerRenderMode()
                .AddAdditionalAssemblies(webView.RootComponents.Select(c => c.ComponentType!.Assembly).Distinct().ToArray());
            _web.Run();
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Hosting;

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application
        {
            builder.Services.AddSingleton<Application, TApp>();
            return builder;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            services.AddRazorComponents().AddInteractiveServerComponents();
            services.AddScoped<CircuitHandler, AlertCircuitHandler>();
            return services;
        }
    }
}
