// Stands in for .NET MAUI on this machine: the main thread, the share sheet and geolocation.
using System.Globalization;

namespace Microsoft.Maui.ApplicationModel
{
    public static class MainThread
    {
        /// <summary>There is no UI thread here; the work runs where it is called.</summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
    }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string? Title { get; set; }
        public ShareFile? File { get; set; }
    }

    public static class Share
    {
        /// <summary>No share sheet here: the title and the file's path go to standard output.</summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"[Share] {request.Title}: {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Maui.Devices.Sensors
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// No GPS here: $MAUI_GEOLOCATION as "lat,lon,alt" is the fix, taken now, as an emulator's
        /// set location; null when it is unset.
        /// </summary>
        public static Task<Location?> GetLocationAsync()
        {
            var setting = Environment.GetEnvironmentVariable("MAUI_GEOLOCATION");
            if (string.IsNullOrWhiteSpace(setting))
                return Task.FromResult<Location?>(null);

            var parts = setting.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return Task.FromResult<Location?>(new Location
            {
                Latitude = parts[0],
                Longitude = parts[1],
                Altitude = parts.Length > 2 ? parts[2] : null,
                Timestamp = DateTimeOffset.Now
            });
        }
    }
}
