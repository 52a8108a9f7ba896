/*
 * Sends a local database file to the server as a multipart form and turns the JSON reply into a
 * success flag and a readable message. The service owns its HttpClient with a five-minute timeout,
 * and UploadFileAsync reports each failure as a false result with text instead of throwing.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;

namespace RuTIMS_GRM.Services;

public class UploadService
{
    private readonly HttpClient _httpClient;
    private const string UploadUrl = "https://feedback-server.example/api/CitizenFeedback/upload-db";

    public UploadService()
    {
        _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromMinutes(5)
        };
    }

    public async Task<(bool Success, string Message)> UploadFileAsync(string dbFilePath)
    {
        try
        {
            // Blank paths and missing files are rejected before any network work.
            if (string.IsNullOrWhiteSpace(dbFilePath))
                return (false, "File path is empty.");

            if (!File.Exists(dbFilePath))
                return (false, $"File not found: {dbFilePath}");

            // The form, stream and content are disposed when the method returns, after the
            // response body has been read.
            using var form = new MultipartFormDataContent();
            using var fileStream = File.OpenRead(dbFilePath);
            using var fileContent = new StreamContent(fileStream);
            fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var fileName = Path.GetFileName(dbFilePath);
            // Sent under form field "file" with the bare file name, not the full local path.
            form.Add(fileContent, "file", fileName);

            // The status code is not checked; the body is parsed whatever it is, so an error reply
            // carrying the expected JSON decides the outcome.
            var response = await _httpClient.PostAsync(ServerSetting.Resolve(UploadUrl), form);
            var raw = await response.Content.ReadAsStringAsync();

            UploadResponse? result;
            try
            {
                // A JSON null body yields null and is reported with the raw text below; a non-JSON
                // body ends in the JsonException branch.
                result = JsonSerializer.Deserialize<UploadResponse>(raw, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch (JsonException jex)
            {
                return (false, $"Failed to parse server response: {jex.Message}");
            }

            if (result is null)
                return (false, $"Invalid response. Raw body: {raw}");

            // The server's message wins when present; otherwise one is built, so Success true with
            // InsertedCount 3 gives "Upload succeeded. Inserted 3 record(s).".
            var message = result.Message
                          ?? (result.Success
                              ? $"Upload succeeded. Inserted {result.InsertedCount} record(s)."
                              : "Upload failed.");

            return (result.Success, message);
        }
        catch (HttpRequestException hex)
        {
            return (false, $"Network error: {hex.Message}");
        }
        catch (Exception ex)
        {
            // A request that exceeds the five-minute timeout throws a cancellation exception,
            // which lands here.
            return (false, $"Unexpected error: {ex.Message}");
        }
    }
}
