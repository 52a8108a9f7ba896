/*
 * Configures and builds the app host. App is registered as the application and the Blazor web view
 * support is added. Each service, including one shared HttpClient, is registered as a singleton,
 * so every component that injects a service gets the same instance.
 */
using Microsoft.Extensions.DependencyInjection;
using RuTIMS_GRM.Services;

namespace RuTIMS_GRM
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();

            builder.Services.AddMauiBlazorWebView();

            // One user per device, so the services and their open databases live for the whole app.
            builder.Services.AddSingleton(sp => new HttpClient());
            builder.Services.AddSingleton<UserSessionService>();
            builder.Services.AddSingleton<UserValidationService>();
            builder.Services.AddSingleton<LoadingService>();
            builder.Services.AddSingleton<InternalDatabaseService>();
            builder.Services.AddSingleton<ExternalDatabaseService>();
            builder.Services.AddSingleton<ExportService>();
            builder.Services.AddSingleton<UploadService>();
            builder.Services.AddSingleton<GrievanceTypeDataService>();
            builder.Services.AddSingleton<PlripOfficeNameService>();
            builder.Services.AddSingleton<FeedbackLodgeService>();

            // Building only assembles the host; the caller starts it with Run.
            return builder.Build();
        }
    }
}
