/*
 * Maps a server's user validation reply; success is text rather than a boolean, and any field
 * absent from the JSON stays null.
 */
using System.Text.Json.Serialization;

namespace RuTIMS_GRM.Services;

public class UserValidationResponse
{
    [JsonPropertyName("success")]
    public string? Success { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [JsonPropertyName("user_type")]
    public string? UserType { get; set; }

    [JsonPropertyName("app_version")]
    public string? AppVersion { get; set; }

    [JsonPropertyName("organization")]
    public string? Organization { get; set; }
}
