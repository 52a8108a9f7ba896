/*
 * Starts the grievance server replacement when Url is first read, and gives every later caller the
 * same base URL.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace RuTIMS_GRM.Tests;

/// <summary>The grievance server replacement, started once in this process on a free loopback port.</summary>
public static class FeedbackServer
{
    private static readonly Lazy<string> Started = new(() =>
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();

        var main = Assembly.Load("FeedbackServer").EntryPoint!;
        // The server's entry point runs on a background thread, so it never keeps the test process
        // alive.
        new Thread(() => main.Invoke(null, new object[] { new[] { "--urls", url } })) { IsBackground = true }.Start();
        using var http = new HttpClient();
        // Polls every 100 ms. After about ten seconds the connection error is no longer caught and
        // escapes.
        for (var attempt = 0; ; attempt++)
        {
            try { http.GetAsync(url + "/api/CitizenFeedback/get_grievance_type").Wait(); return url; }
            catch when (attempt < 100) { Thread.Sleep(100); }
        }
    });

    public static string Url => Started.Value;
}
