/*
 * Posts one fax request to a server's send endpoint with a bearer token and returns the parsed
 * JSON reply. SendFaxAsync checks its three string arguments, builds a JSON body with a single
 * recipient entry and a fixed embedded file, logs the request, awaits the response and logs its
 * body, pretty-printed when it parses as JSON. A non-success status yields null. A success whose
 * body is null or not a JSON object, or any other exception inside the try, is logged and
 * rethrown.
 */
using System;
using System.Threading.Tasks;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalviTix
{
    public class FaxSend
    {
        /// <summary>
        /// Sends a fax using RestSharp
        /// </summary>
        /// <param name="serverIp">BASE URL of the fax server</param>
        /// <param name="accessToken">OAuth2.0 access token</param>
        /// <param name="recipientFaxNumber">Fax number to send to</param>
        /// <returns>Fax message details</returns>
        public static async Task<JObject> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber)
        {
            // Validate input parameters
            if (string.IsNullOrEmpty(serverIp))
                throw new ArgumentException("Server IP cannot be null or empty", nameof(serverIp));
                
            if (string.IsNullOrEmpty(accessToken))
                throw new ArgumentException("Access token cannot be null or empty", nameof(accessToken));
                
            if (string.IsNullOrEmpty(recipientFaxNumber))
                throw new ArgumentException("Recipient fax number cannot be null or empty", nameof(recipientFaxNumber));

            Console.WriteLine("Sending fax with RestSharp...");
            
            try
            {                // Create RestClient with options
                // The send path is appended to serverIp as given. MaxTimeout is in milliseconds.
                // With ThrowOnAnyError false, HTTP and transport failures are reported on the
                // response object, so the IsSuccessful check below handles them instead of an
                // exception.
                var options = new RestClientOptions($"{serverIp}/api/fax/sendfax")
                {
                    ThrowOnAnyError = false,
                    MaxTimeout = 60000 // 60 seconds
                };
                
                var client = new RestClient(options);
                // The request sets no resource path, so it targets the full URL held in the
                // options.
                var request = new RestRequest
                {
                    Method = Method.Post
                };
                
                // Add authentication header
                request.AddHeader("Authorization", $"Bearer {accessToken}");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Accept", "application/json");
                
                // Construct the request body
                var requestBody = new
                {
                    RecipientList = new[]
                    {
                        new
                        {
                            // The recipient list always holds exactly this one entry with the
                            // caller's number. FileName and FileData are fixed values sent
                            // unchanged on every call, whatever the recipient.
                            type = "N",
                            value = recipientFaxNumber
                        }
                    },
                    FileName = @"100kb.txt",
                    FileData = "0H4sIAAAAAAAACjPUMzAw1DMwUjDEwDGMDYDEmmA0IKdqKJDn7+3p4GyoROGvoAEEmqpWCsiJysyN/tO6Ot4wuFpAA"
                };
                
                // Add request body
                request.AddJsonBody(requestBody);
                
                Console.WriteLine($"POST {options.BaseUrl}");
                Console.WriteLine("Request Body:");
                // The anonymous object is serialized here only for the log. The body actually sent
                // is serialized separately by AddJsonBody.
                Console.WriteLine(JsonConvert.SerializeObject(requestBody, Newtonsoft.Json.Formatting.Indented));
                  // Execute the request
                var response = await client.ExecuteAsync(request);
                
                Console.WriteLine($"Response Status: {response.StatusCode}");
                Console.WriteLine("Response Body:");
                
                if (response.Content != null)
                {
                    // Deserializing and then reserializing re-indents any valid JSON, arrays
                    // included. A parse error falls to the catch, which prints the text unchanged.
                    try
                    {
                        // Try to parse as JSON and format it
                        var formattedJson = JsonConvert.SerializeObject(
                            JsonConvert.DeserializeObject(response.Content), 
                            Newtonsoft.Json.Formatting.Indented);
                        Console.WriteLine(formattedJson);
                    }
                    catch
                    {
                        // If not valid JSON, output raw content
                        Console.WriteLine(response.Content);
                    }
                }
                else
                {
                    Console.WriteLine("No content in response");
                }
                
                // IsSuccessful is false both for a non-2xx status and for a transport failure such
                // as a timeout. Both cases return null rather than throw, so callers must check
                // for null.
                if (!response.IsSuccessful)
                {
                    Console.WriteLine($"Request failed with status code: {response.StatusCode}");
                    if (response.ErrorMessage != null)
                    {
                        Console.WriteLine($"Error Message: {response.ErrorMessage}");
                    }
                    return null;
                }
                
                // Parse the response
                if (response.Content == null)
                {
                    // This is reached only on a successful status. The exception thrown here is
                    // caught below, logged and rethrown.
                    Console.WriteLine("Response content is null");
                    throw new Exception("Response content is null");
                }
                
                // JObject.Parse throws if the body is a JSON array, a bare value or not JSON at
                // all, so a successful reply must be a JSON object.
                var messageDetails = JObject.Parse(response.Content);
                Console.WriteLine("Fax sent successfully!");
                return messageDetails;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error occurred: {ex.Message}");
                
                // Check for common connection issues
                if (ex.GetType().Name == "HttpRequestException" || ex.GetType().Name == "SocketException" || ex.GetType().Name == "TaskCanceledException")
                {
                    Console.WriteLine($"Connection issue detected. Please check that the server at {serverIp} is running and accessible.");
                }
                
                // Re-throw to allow caller to handle the exception
                throw;
            }
        }
    }
}
