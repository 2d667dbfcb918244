using System;
using System.IO;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

using RestRequest = RestSharp.RestRequest;
using RestResponse = RestSharp.RestResponse;

namespace FaxRetrievedll
{
    public static class FaxRetriever
    {
        /// <summary>
        /// Returns true only when the response is successful, has a body, and the file write
        /// finishes; serverIp serves as the client's base URL.
        /// </summary>
        public static async Task<bool> GetFaxDetailsAsync(string serverIp, string accessToken, string messageId, CancellationToken cancellationToken, string filePath)
        {
            // Initialize RestClient
            var client = new RestClient(serverIp);
            // Two limits apply: this per-request timeout and the caller's cancellationToken, and
            // whichever ends first stops the call.
            var request = new RestRequest("/api/message/download", Method.Post)
            {
                Timeout = TimeSpan.FromSeconds(30) // Set timeout for the request
            };

            // Add authorization headers
            request.AddHeader("Authorization", $"Bearer {accessToken}");
            request.AddHeader("Content-Type", "application/json");

            // Construct the request body as an anonymous object
            var requestBody = new
            {
                MessageId = messageId,        
                LineId = 1 ,                 
                ImageFormat = "PDF"       ,
                Cancel=0,
                PageNumbers = new[] {2,5}     
            };

            // Serialize the body to JSON using Newtonsoft.Json
            string jsonBody = JsonConvert.SerializeObject(requestBody);
            // The body is passed as an already serialized string, so RestSharp sends it as-is
            // under the application/json content type.
            request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);

            try
            {
                // Send request asynchronously with cancellation token
                RestResponse faxResponse = await client.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);

                // Check for success status
                if (faxResponse.IsSuccessful && faxResponse.RawBytes != null)
                {
                    // Save the fax content to the file
                    await File.WriteAllBytesAsync(filePath, faxResponse.RawBytes, cancellationToken).ConfigureAwait(false);
                    // Any existing file at filePath has been overwritten by now, since
                    // WriteAllBytesAsync replaces it.
                    Console.WriteLine($"Fax saved to: {filePath}");
                    return true; // Operation succeeded
                }
                else
                {
                    // Log failure details
                    Console.WriteLine($"❌ Failed to retrieve fax. Status: {(int)faxResponse.StatusCode}");
                    Console.WriteLine($"❌ Error: {faxResponse.ErrorMessage}");
                    Console.WriteLine($"❌ Raw response: {faxResponse.Content}");
                    return false; // Operation failed
                }
            }
            catch (OperationCanceledException)
            {
                // This catches cancellation from the token during either the request or the file
                // write, because TaskCanceledException derives from OperationCanceledException.
                Console.WriteLine("⏱️ Fax retrieval canceled due to timeout.");
                return false; // Timed out
            }
            catch (Exception ex)
            {
                // Other errors, such as a bad filePath or an I/O failure, surface only as this
                // message and a false result.
                Console.WriteLine($"🚨 Exception while retrieving fax: {ex.Message}");
                return false; // Exception occurred
            }
        }
    }
}
