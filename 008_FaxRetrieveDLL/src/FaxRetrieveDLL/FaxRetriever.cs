/*
 * Posts a message ID with fixed conversion settings as multipart form data to port 7070 of the
 * given host and saves the raw response body to the given path. It returns true on success; every
 * failure is thrown, cancellations unchanged and other errors rewrapped.
 */
using RestSharp;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace FaxRetrievedll
{
    public static class FaxRetriever
    {
        public static async Task<bool> GetFaxDetailsAsync(string serverIp, string accessToken, string messageId, CancellationToken cancellationToken, string filePath)
        {
            try
            {
                var options = new RestClientOptions($"http://{serverIp}:7070/api");
                using var client = new RestClient(options);
                var request = new RestRequest("v1.0/convert/message", Method.Post);
                request.AddHeader("Authorization", $"Bearer {accessToken}");
                request.AddHeader("Accept", "application/json");
                // Forces a multipart body even though only plain form values are added.
                request.AlwaysMultipartFormData = true;

                request.AddParameter("messageId", messageId);
                request.AddParameter("fileTypes", "3");
                request.AddParameter("attachmentsNeeded", "false");
                request.AddParameter("resultCount", "100");
                request.AddParameter("quality", "500");

                var response = await client.ExecuteAsync(request, cancellationToken).ConfigureAwait(false);

                // A cancellation seen here is rethrown, not reported as a failed fetch.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Fax retrieval canceled.");
                }

                // Any successful status with a body, even an empty one, is written; an existing
                // file at the path is overwritten.
                if (response.IsSuccessful && response.RawBytes != null)
                {
                    await File.WriteAllBytesAsync(filePath, response.RawBytes, cancellationToken).ConfigureAwait(false);
                    return true;
                }

                // Caught by the general handler below, so it arrives as the inner exception of
                // another wrapper.
                throw new Exception("Failed to retrieve fax.");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (HttpRequestException ex)
            {
                throw new Exception("Network error while retrieving fax.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Unexpected error while retrieving fax.", ex);
            }
        }
    }
}
