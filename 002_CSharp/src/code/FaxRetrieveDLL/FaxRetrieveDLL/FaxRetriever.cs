/*
 * Downloads one fax message as a file by posting a JSON request to the server's download endpoint
 * and writing the response bytes to disk. Every outcome is logged, echoed to the console and
 * reported as a bool, including HTTP failures, cancellations and exceptions. Callers see true only
 * when the file was written.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using RestSharp;
using log4net;

namespace FaxRetrieveDLL
{
    public static class FaxRetriever
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FaxRetriever));

        public static async Task<bool> GetFaxDetailsAsync(string serverIp, string accessToken, string messageId, System.Threading.CancellationToken cancellationToken, string filePath)
        {
            Logger.Info("Start of FaxRetriever.GetFaxDetailsAsync");

            // serverIp becomes the base URL, so it must include the scheme and any port.
            var client = new RestClient(serverIp);
            // This per-request timeout runs alongside the caller's token, and whichever expires
            // first ends the call.
            var request = new RestRequest("/api/message/download", Method.Post)
            {
                Timeout = TimeSpan.FromSeconds(30)  // Explicit timeout
            };

            request.AddHeader("Authorization", "Bearer " + accessToken);
            request.AddHeader("Content-Type", "application/json");

            // Build the request body as anonymous object
            var requestBody = new
            {
                id = messageId,
                fileType = 1,
                saveFileName = "PDF",
                sendFax = 0,
                downloadDirs = new[] { 2, 5 }
            };

            string jsonBody = JsonConvert.SerializeObject(requestBody);
            request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);
            try
            {
                // Execute the request asynchronously with explicit timeout handling
                RestResponse faxResponse = await client.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);
                // A non-success status or transport failure does not throw here; it goes to the
                // else branch. A missing body is also treated as a failure.
                if (faxResponse.IsSuccessful && faxResponse.RawBytes != null)
                {
                    // Overwrites any existing file at filePath with the whole response body, which
                    // is already held in memory.
                    await File.WriteAllBytesAsync(filePath, faxResponse.RawBytes, cancellationToken).ConfigureAwait(false);
                    Logger.Info("Fax saved to: " + filePath);
                    Console.WriteLine("Fax saved to: " + filePath);
                    return true;
                }
                else
                {
                    // Content is the body decoded as text, which shows what the server sent back
                    // instead of the file.
                    Logger.Error($"Failed to retrieve fax. Status: {(int)faxResponse.StatusCode}, Error: {faxResponse.ErrorMessage}, Raw response: {faxResponse.Content}");


                    Console.WriteLine($"❌ Failed to retrieve fax. Status: {(int)faxResponse.StatusCode}");
                    Console.WriteLine("❌ Error: " + faxResponse.ErrorMessage);
                    Console.WriteLine("❌ Raw response: " + faxResponse.Content);
                    return false;
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Warn("Fax retrieval canceled due to timeout.");
                Console.WriteLine("⏱️ Fax retrieval canceled due to timeout.");
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while retrieving fax: " + ex.Message, ex);
                Console.WriteLine("🚨 Exception while retrieving fax: " + ex.Message);
                return false;
            }
        }
    }
}
