/*
 * Defines the JSON shapes for feedback API responses: an envelope with a success flag, a list of
 * results, a message and a grmCode, plus the per-item result. JsonPropertyName maps each property
 * to its snake_case or camelCase field in the JSON.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace RuTIMS_GRM.Services;

public class FeedbackLodgeApiResponse
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }

    [JsonPropertyName("data")]
    public List<FeedbackLodgeResult>? Data { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [JsonPropertyName("grmCode")]
    public string? GrmCode { get; set; }
}

public class FeedbackLodgeResult
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// Dates are kept as raw strings and are not parsed.
    /// </summary>
    [JsonPropertyName("registered_date")]
    public string? RegisteredDate { get; set; }

    [JsonPropertyName("office_name")]
    public string? OfficeName { get; set; }

    [JsonPropertyName("grmCode")]
    public string GrmCode { get; set; } = string.Empty;

    [JsonPropertyName("grievance")]
    public string Grievance { get; set; } = string.Empty;

    [JsonPropertyName("grievance_desc")]
    public string GrievanceDesc { get; set; } = string.Empty;

    [JsonPropertyName("status")]
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Nullable, so a missing or null field stays null instead of becoming false.
    /// </summary>
    [JsonPropertyName("reminder")]
    public bool? Reminder { get; set; }

    [JsonPropertyName("rem_clar_date")]
    public string? RemClarDate { get; set; }

    [JsonPropertyName("tookAction")]
    public bool? TookAction { get; set; }
}
