using System.Net.Http.Json;

namespace RuTIMS_GRM.Services;

/// <summary>
/// Checks a sign-in with the server. Every failure comes back as Success "0" with a message, never
/// as null.
/// </summary>
public class UserValidationService
{
    private readonly HttpClient _httpClient;
    private const string API_URL = "https://feedback-server.example/api/CitizenFeedback/validate_user";

    public UserValidationService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<UserValidationResponse> ValidateUserAsync(string email, string password)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync(ServerSetting.Resolve(API_URL), new { email, password });
            if (!response.IsSuccessStatusCode)
                return new UserValidationResponse { Success = "0", Message = $"Error: {response.StatusCode}" };

            var result = await response.Content.ReadFromJsonAsync<UserValidationResponse>();
            return result ?? new UserValidationResponse { Success = "0", Message = "Empty or null response" };
        }
        catch (Exception ex)
        {
            // Covers an unreachable server and a body that is not the expected JSON.
            return new UserValidationResponse { Success = "0", Message = "Error validating user: " + ex.Message };
        }
    }
}
