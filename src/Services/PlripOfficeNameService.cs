/*
 * Refreshes the local office list from the server: fetches JSON, replaces the table contents and
 * reports the outcome as a bool. Failures are written to the console instead of thrown, so callers
 * only see false.
 */
using System.Net.Http.Json;
using RuTIMS_GRM.Data;

namespace RuTIMS_GRM.Services;

public class PlripOfficeNameService
{
    private readonly HttpClient _httpClient;
    private readonly InternalDatabaseService _databaseIn;
    private const string API_URL = "https://feedback-server.example/api/CitizenFeedback/get_plrip_office_name";

    public PlripOfficeNameService(
        HttpClient httpClient, 
        InternalDatabaseService databaseIn)
    {
        _httpClient = httpClient;
        _databaseIn = databaseIn;
    }

    public async Task<bool> FetchAndSavePlripOfficeNameAsync()
    {
        try
        {
            // The constant address is passed through ServerSetting.Resolve, so the request goes to
            // whatever that returns.
            var response = await _httpClient.GetAsync(ServerSetting.Resolve(API_URL));
            if (response.IsSuccessStatusCode)
            {
                // Case-insensitive matching lets JSON names that differ from the declared ones
                // only in case still bind.
                var jsonResponse = await response.Content.ReadFromJsonAsync<List<PlripOfficeNameData>>(
                new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
                // A literal null body skips the table and returns false below; an empty array
                // still clears the table, saves nothing and returns true.
                if (jsonResponse != null)
                {
                    // The table is emptied first so the new list replaces the old one instead of
                    // colliding with it on Id; this delete runs apart from the insert's
                    // transaction.
                    await _databaseIn.DeleteAllPlripOfficeNameAsync();
                    List<PlripOfficeNameData> offices = new List<PlripOfficeNameData>();
                    foreach (var office in jsonResponse)
                    {
                        offices.Add(new PlripOfficeNameData
                        {
                            Id = office.Id,
                            OfficeCode = office.OfficeCode,
                            OfficeName = office.OfficeName,
                        });
                    }
                    await _databaseIn.SavePlripOfficeNameAsync(offices);
                    return true;
                }
            }
            else
            {
                // On a non-success status the body is read only for the log line, then the method
                // falls through to return false.
                string errorContent = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"Error: {response.StatusCode} - {errorContent}");
            }
            return false;
        }
        catch (Exception ex)
        {
            // Network, JSON and database exceptions all end here as false.
            Console.WriteLine("Error fetching api data: " + ex.Message);
            return false;
        }
    }
}
