/*
 * Creates a fax job on a device's scan API by posting a JSON request for immediate transmission to
 * one fax number. The request is authorised with the caller's access token. A successful response
 * body is parsed and returned. A failed one is logged and turned into null.
 */
namespace GalviTix
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class FaxSend
    {
        public static async Task<JObject> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber)
        {
            string outputWorkflowUrl = $"https://{serverIp}/scan-api/v1.0/outputWorkflow";

            // Define request body
            var requestBody = new
            {
                fax = new
                {
                    transmissionType = "NOW",
                    dialingCode = 18,
                    dialingMode = 1,
                    frgText = "test from code"
                },
                destinationRecipient = new[]
                {
                    new
                    {
                        type = "FaxNumber",
                        faxNumber = recipientFaxNumber
                    }
                }
            };

            HttpClient client = new HttpClient();
            // The token goes inside an OAuth-realm Authorization value rather than a Bearer
            // header, and Accept asks for the versioned scan media type.
            client.DefaultRequestHeaders.Add("Authorization", $"OAuth realm=\"OAuth\",oauth_token=\"{accessToken}\"");
            client.DefaultRequestHeaders.Add("Accept", "application/vnd.scan-v1.0+json");

            HttpContent content = new StringContent(JsonConvert.SerializeObject(requestBody), System.Text.Encoding.UTF8, "application/json");

            Console.WriteLine($"Contacting {outputWorkflowUrl}");

            // A non-success status does not throw here and is handled by the branch below, but
            // network failures propagate to the caller.
            HttpResponseMessage response = await client.PostAsync(outputWorkflowUrl, content);

            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"Fax job created successfully. Response: {responseBody}");
                // Parsing throws if the success body is not a JSON object.
                return JObject.Parse(responseBody);
            }
            else
            {
                Console.WriteLine($"Error creating fax job. Status code: {response.StatusCode}");
                Console.WriteLine(await response.Content.ReadAsStringAsync());
                // Null is the only failure signal, so callers must check it before reading fields
                // such as the job id.
                return null;
            }
        }
    }
}
