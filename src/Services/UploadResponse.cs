/*
 * Describes the JSON reply to a database upload: a success flag, status text, the count of
 * inserted records and an optional message, from which UploadService builds its result text.
 */
using System.Text.Json.Serialization;

namespace RuTIMS_GRM.Services;

public class UploadResponse
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("insertedCount")]
    public int InsertedCount { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }
}
