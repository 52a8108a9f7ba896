/*
 * Wraps two calls to a feedback API for one code: a GET that checks lodged feedback and returns
 * its records, and a POST that lodges a reminder. Both pass their URL through
 * ServerSetting.Resolve, read the same response envelope, and write failures to the console
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Text.Json;

namespace RuTIMS_GRM.Services
{
    public class FeedbackLodgeService
    {
        /// <summary>
        /// Supplied by the caller, shared by both methods, and never disposed here.
        /// </summary>
        private readonly HttpClient _httpClient;
        private const string API_URL = "https://feedback-api.example/api/CitizenFeedback/check_feedback";
        private const string REMINDER_URL = "https://feedback-api.example/api/CitizenFeedback/lodge_reminder";

        public FeedbackLodgeService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// A null result means failure: an HTTP error, an empty or unsuccessful envelope, or an
        /// exception. An empty list means success with no records, so callers must tell the two
        /// apart.
        /// </summary>
        public async Task<List<FeedbackLodgeResult>> FetchFeedbackLodgeAsync(string grmCode)
        {
            try
            {
                // Escaping keeps characters such as spaces or & from breaking the query; "A B"
                // becomes "A%20B". A null code makes EscapeDataString throw, which the catch turns
                // into null.
                string urlWithParam = $"{ServerSetting.Resolve(API_URL)}?grmCode={Uri.EscapeDataString(grmCode)}";

                HttpResponseMessage response = await _httpClient.GetAsync(urlWithParam);

                if (!response.IsSuccessStatusCode)
                {
                    System.Console.WriteLine("No response from the server");
                    return null;
                }

                var result = await response.Content.ReadFromJsonAsync<FeedbackLodgeApiResponse>();

                if (result == null)
                {
                    System.Console.WriteLine("Empty or null response");
                    return null;
                }

                if (!result.Success)
                {
                    System.Console.WriteLine(result.Message ?? "No data found");
                    return null;
                }

                // A successful envelope with no Data gives an empty list, not null.
                return result.Data ?? new List<FeedbackLodgeResult>();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error fetching feedback lodge: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Posts a reminder/clarification for the code. True only when the server answered that it
        /// took it; every failure is logged and gives false.
        /// </summary>
        public async Task<bool> LodgeReminderAsync(string grmCode)
        {
            try
            {
                // The anonymous object is sent as a JSON body of the form {"grmCode": "..."}.
                HttpResponseMessage response = await _httpClient.PostAsJsonAsync(ServerSetting.Resolve(REMINDER_URL), new { grmCode });

                if (!response.IsSuccessStatusCode)
                {
                    System.Console.WriteLine("No response from the server");
                    return false;
                }

                var result = await response.Content.ReadFromJsonAsync<FeedbackLodgeApiResponse>();
                // A null body and Success false both give false.
                return result?.Success == true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error lodging reminder: " + ex.Message);
                return false;
            }
        }
    }
}
