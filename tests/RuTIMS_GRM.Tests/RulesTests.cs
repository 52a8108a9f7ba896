/*
 * Checks service rules directly, without pages. The rules covered are: exporting local records to
 * a file, importing them back by updating or inserting by code, de-duplicating downloaded lists,
 * converting the GPS date text, and checking upload input. The last test runs a raw TCP listener
 * on a free loopback port. The listener reads one multipart request and answers with a non-JSON
 * 502, so the upload's parse failure can be checked without the feedback server.
 */
using System.Net;
using System.Net.Sockets;
using SQLite;

namespace RuTIMS_GRM.Tests;

public class RulesTests
{
    [Fact]
    public async Task Export_writes_nothing_without_rows_and_renumbers_the_rows_it_writes()
    {
        using var app = new TestApp();
        var export = app.Get<ExportService>();
        var local = app.Get<ExternalDatabaseService>();

        // With no local rows, export returns failure, a message and a null path. It must also
        // leave the exports folder missing or empty.
        Assert.Equal((false, "No records found to export.", (string?)null), await export.ExportDatabaseByDbNameAsync("empty"));
        Assert.False(Directory.Exists(TestApp.ExportsFolder) && Directory.GetFiles(TestApp.ExportsFolder).Length > 0);

        await local.InsertFeedbackLodgeAsync(new FeedbackLodge { GrmCode = "a" });
        await local.InsertFeedbackLodgeAsync(new FeedbackLodge { GrmCode = "b", PhotoBytes = new byte[] { 1, 2 } });
        // After the table is cleared, only "c" remains. Its exported row must have Id 1, whatever
        // its local Id, and must keep its photo bytes.
        await local.clearTable();
        await local.InsertFeedbackLodgeAsync(new FeedbackLodge { GrmCode = "c", PhotoBytes = new byte[] { 1, 2 } });
        var (success, _, path) = await export.ExportDatabaseByDbNameAsync("c");

        Assert.True(success);
        var db = new SQLiteAsyncConnection(path!);
        var row = Assert.Single(await db.Table<FeedbackLodge>().ToListAsync());
        await db.CloseAsync();
        Assert.Equal((1, "c"), (row.Id, row.GrmCode));
        Assert.Equal(new byte[] { 1, 2 }, row.PhotoBytes);
    }

    [Fact]
    public async Task Import_updates_known_codes_inserts_others_and_refuses_a_missing_file()
    {
        using var app = new TestApp();
        var local = app.Get<ExternalDatabaseService>();
        await local.InsertFeedbackLodgeAsync(new FeedbackLodge { GrmCode = "old", Description = "before" });
        await local.InsertFeedbackLodgeAsync(new FeedbackLodge { GrmCode = "new", Description = "incoming" });
        // The update by Id 1 changes "old" to "after" before the export, so the file holds
        // old:after and new:incoming.
        await local.UpdateFeedbackLodgeAsync(new FeedbackLodge { Id = 1, GrmCode = "old", Description = "after" });
        var (_, _, path) = await app.Get<ExportService>().ExportDatabaseByDbNameAsync("both");
        await local.clearTable();
        // The local table now holds old:before. Import must overwrite that row by its matching
        // code and append "new" after it.
        await local.InsertFeedbackLodgeAsync(new FeedbackLodge { GrmCode = "old", Description = "before" });

        Assert.Equal((true, "Imported successfully."), await local.ImportExportedDbAsync(path!));
        var rows = await local.GetAllFeedbackLodgeAsync();
        Assert.Equal(new[] { "old:after", "new:incoming" }, rows.Select(r => $"{r.GrmCode}:{r.Description}"));
        // A path with no file is refused with a message rather than an exception.
        Assert.Equal((false, "Exported file not found."), await local.ImportExportedDbAsync(path + ".missing"));
    }

    [Fact]
    public async Task Downloaded_lists_show_each_type_and_office_once()
    {
        using var app = new TestApp();
        var lists = app.Get<InternalDatabaseService>();
        // Type "B" appears at Ids 1 and 3. Only 1:B is expected to survive, listed before 2:A,
        // which is ascending Id order.
        await lists.SaveGrievanceTypeAsync(new() { new() { Id = 1, GrievanceType = "B" }, new() { Id = 2, GrievanceType = "A" }, new() { Id = 3, GrievanceType = "B" } });
        // Code Z9 appears twice. Its first name "Z" is expected to be kept, and the offices come
        // back ordered by code: A1 first, then Z9.
        await lists.SavePlripOfficeNameAsync(new() { new() { Id = 1, OfficeCode = "Z9", OfficeName = "Z" }, new() { Id = 2, OfficeCode = "A1", OfficeName = "A" }, new() { Id = 3, OfficeCode = "Z9", OfficeName = "Z again" } });

        Assert.Equal(new[] { "1:B", "2:A" }, (await lists.GetDistinctGrievanceTypeAsync()).Select(t => $"{t.Id}:{t.GrievanceType}"));
        Assert.Equal(new[] { "A1:A", "Z9:Z" }, (await lists.GetDistinctPlripOfficeNameAsync()).Select(o => $"{o.OfficeCode}:{o.OfficeName}"));
    }

    [Fact]
    public void Gps_date_reads_text_then_ticks_and_nothing_else()
    {
        // "yyyy-MM-dd HH:mm:ss" text parses directly. "2" falls back to ticks and gives
        // DateTime(2). "02/01/2026" matches neither, so it gives null.
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), new FeedbackLodge { GpsDateString = "2026-01-02 03:04:05" }.GpsDate);
        Assert.Equal(new DateTime(2), new FeedbackLodge { GpsDateString = "2" }.GpsDate);
        Assert.Null(new FeedbackLodge { GpsDateString = "02/01/2026" }.GpsDate);
        // Setting GpsDate writes whole seconds only, so the 900 ms is dropped from the text.
        Assert.Equal("2026-01-02 03:04:05", new FeedbackLodge { GpsDate = new DateTime(2026, 1, 2, 3, 4, 5, 900) }.GpsDateString);
    }

    [Fact]
    public async Task Upload_refuses_bad_paths_and_a_reply_that_is_not_json()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for the
        // app's server URL.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var reply = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var buffer = new byte[65536];
            var request = "";
            // The request is read until the "--\r\n" that ends a multipart body, so the whole
            // upload is consumed before the reply is sent. Latin1 maps each byte to one char, so
            // split reads cannot garble the marker.
            while (!request.Contains("--\r\n"))
                request += System.Text.Encoding.Latin1.GetString(buffer, 0, await stream.ReadAsync(buffer));
            // Content-Length 9 matches the nine bytes of "<html>502".
            await stream.WriteAsync("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 9\r\nConnection: close\r\n\r\n<html>502"u8.ToArray());
        });
        using var app = new TestApp($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
        var upload = app.Get<UploadService>();
        var file = Path.Combine(FileSystem.AppDataDirectory, "x.db3");
        File.WriteAllText(file, "x");

        // A whitespace-only path counts as empty.
        Assert.Equal((false, "File path is empty."), await upload.UploadFileAsync(" "));
        Assert.Equal((false, $"File not found: {file}.gone"), await upload.UploadFileAsync(file + ".gone"));
        var (success, message) = await upload.UploadFileAsync(file);
        // Awaiting the listener task ensures the reply was sent, and surfaces any error in it,
        // before the listener stops.
        await reply;
        listener.Stop();
        Assert.False(success);
        Assert.StartsWith("Failed to parse server response:", message);
    }
}
