/*
 * Queries a fax server's REST API over HTTPS for an incoming fax matching a message ID, returning
 * the parsed JSON reply or null when the call fails.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Net;
using System.Threading.Tasks;

namespace FaxStatDLL
{
    public class FaxDetails
    {
        /// <summary>
        /// Builds a fresh client for each call and sends one filtered GET authorized with the
        /// bearer token.
        /// </summary>
        public static async Task<JObject> GetFaxDetailsAsync(string serverIp, string accessToken, string messageId)
        {
            // Create RestClient
            var options = new RestClientOptions($"https://{serverIp}")
            {
                RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None
            };
            var client = new RestClient(options);

            // Create the RestRequest
            var request = new RestRequest("/api/v2/fax", Method.Get);
            request.AddHeader("Authorization", $"Bearer {accessToken}");

            // The filter values are fixed: mailbox 1, incoming faxes from all folders, and the
            // first page of at most five results.
            request.AddQueryParameter("mailbox_id", "1");
            request.AddQueryParameter("type", "IN");
            request.AddQueryParameter("folder", "all");
            request.AddQueryParameter("direction_sort", "asc");
            request.AddQueryParameter("page", "1");
            request.AddQueryParameter("results_per_page", "5");
            // Doubling each quote keeps the ID inside the filter literal, so O'Brien becomes
            // 'O''Brien'; a null ID yields an empty literal.
            request.AddQueryParameter("where", $"MessageId eq '{messageId?.Replace("'", "''")}'");

            // Use fully qualified name for ServicePointManager
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Call the API
            var response = await client.ExecuteAsync(request);

            // Check for unauthorized response
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Other failures below also return null, so null alone does not mean the token
                // expired.
                return null; // New token needed
            }

            // Handle other responses
            if (response.IsSuccessful)
            {
                // JObject.Parse throws if the body is not a JSON object.
                return JObject.Parse(response.Content);
            }
            else
            {
                // Handle errors
                Console.WriteLine($"Fax Details API Error: {response.ErrorMessage}");
                return null;
            }
        }
    }
}
