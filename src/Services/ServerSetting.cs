namespace RuTIMS_GRM.Services;

/// <summary>
/// When GRM_SERVER_URL is set, the fixed server URLs go to that origin with the same path; it is
/// read at each call.
/// </summary>
public static class ServerSetting
{
    public static string Resolve(string url)
    {
        var origin = Environment.GetEnvironmentVariable("GRM_SERVER_URL");
        return string.IsNullOrWhiteSpace(origin) ? url : origin.TrimEnd('/') + new Uri(url).PathAndQuery;
    }
}
