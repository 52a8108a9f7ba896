/*
 * Downloads the list of grievance types and replaces the local copy held by
 * InternalDatabaseService. It returns true only when a non-null list was parsed and saved.
 * Otherwise, on an error status or any exception, it writes the problem to the console and returns
 * false.
 */
using RuTIMS_GRM.Data;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace RuTIMS_GRM.Services
{
    public class GrievanceTypeDataService
    {
        private readonly HttpClient _httpClient;
        private readonly InternalDatabaseService _databaseIn;
        private const string API_URL = "https://grievance-api.example/api/CitizenFeedback/get_grievance_type";

        public GrievanceTypeDataService(HttpClient httpClient, InternalDatabaseService databaseIn)
        {
            _httpClient = httpClient;
            _databaseIn = databaseIn;
        }

        public async Task<bool> FetchAndSaveGrievanceTypeAsync()
        {
            try
            {              
                // The URL constant is passed through ServerSetting.Resolve before each request.
                var response = await _httpClient.GetAsync(ServerSetting.Resolve(API_URL));
                if (response.IsSuccessStatusCode)
                {
                    // Case-insensitive matching lets the JSON field names bind to the model
                    // properties regardless of casing.
                    var jsonResponse = await response.Content.ReadFromJsonAsync<List<GrievanceTypeData>>(
                        new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true,                          
                        }
                    );

                    // A JSON null body returns false and leaves the table untouched; an empty
                    // array clears the table and returns true.
                    if (jsonResponse != null)
                    {                      
                        // Existing rows are deleted first so the table holds only the server's
                        // list; the delete and the save are separate calls.
                        await _databaseIn.DeleteAllGrievanceTypeAsync();

                        // Only Id and GrievanceType are copied into new objects before saving.
                        var grievanceTypes = new List<GrievanceTypeData>();
                        foreach (var x in jsonResponse)
                        {
                            grievanceTypes.Add(new GrievanceTypeData
                            {
                               Id = x.Id,
                               GrievanceType = x.GrievanceType,
                            });
                        }
                        await _databaseIn.SaveGrievanceTypeAsync(grievanceTypes);
                        return true;
                    }
                }
                else
                {
                    // For a non-success status, the response body is logged along with the status
                    // code.
                    var error = await response.Content.ReadAsStringAsync();                 
                    Console.WriteLine($"Error: {response.StatusCode} - {error}");                  
                }
                return false;
            }
            catch (Exception ex)
            {                Console.WriteLine($"Error fetching api data: {ex.Message}"); 
                // Network, parse and database exceptions all end here as a false result.
                return false;
            }
        }
    }
}
