using System;
using log4net;
using log4net.Config;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace FaxUploadDocDLL
{
    public class FaxUploader
    {
        // Initialize the logger
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FaxUploader));

        /// <summary>
        /// Method to upload fax document
        /// </summary>
        /// <param name="serverIp">The destination server and hub directory IP.</param>
        /// <param name="accessToken">The respective user access token of the server.</param>
        /// <param name="filePath">The full file path of the fax doc to be uploaded.</param>
        /// <returns>Return null or a valid JObject</returns>
        public static async Task<JObject?> UploadFaxAsync(string serverIp, string accessToken, string filePath)
        {
            // Configure log4net (load from config file)
            var logRepository = LogManager.GetRepository(Assembly.GetEntryAssembly());
            // Runs on every call and outside the try, so a failure here reaches the caller instead
            // of becoming null. The config path is resolved against the current working directory.
            XmlConfigurator.Configure(logRepository, new FileInfo("log4net.config"));
            
            // Every failure below ends as a null return, so callers can tell causes apart only
            // from the log.
            try
            {
                // Validate input parameters
                if (string.IsNullOrEmpty(serverIp))
                {
                    Logger.Error("Server IP is required.");
                    throw new ArgumentException("Server IP is required.", nameof(serverIp));
                }

                if (string.IsNullOrEmpty(accessToken))
                {
                    Logger.Error("Access token is required.");
                    throw new ArgumentException("Access token is required.", nameof(accessToken));
                }

                // File.Exists is also false when the file is unreadable, and the file can still
                // vanish before it is sent.
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    Logger.Error($"File not found: {filePath}");
                    throw new FileNotFoundException("Original doc to be uploaded is missing. File not found.", filePath);
                }

                Logger.Info($"Uploading fax document to server {serverIp} using token: *****...");

                // Prepare HTTP client
                var client = new RestClient(serverIp);
                // serverIp becomes the client's base URI, so it must be an absolute URL with a
                // scheme; otherwise the failure lands in the general catch.
                var request = new RestRequest("/api/upload", Method.Post) { RequestFormat = DataFormat.Json };

                // Set up headers (no Content-Type header)
                request.AddHeader("Authorization", $"Bearer {accessToken}");

                // Add the file to the request
                request.AddFile("file", filePath);

                // Execute the request
                var response = await client.ExecuteAsync(request);

                // Check response status
                if (response.IsSuccessful)
                {
                    Logger.Info("Upload succeeded, parsing the response content...");

                    // Parse response content
                    if (!string.IsNullOrEmpty(response.Content))
                    {
                        Logger.Info("Successfully parsed the response content.");
                        // A body that is not a JSON object makes Parse throw, which also ends as
                        // null.
                        return JObject.Parse(response.Content);
                    }
                    else
                    {
                        Logger.Error("Upload succeeded but response content is empty.");

                        throw new Exception($"Upload succeeded but response content is empty.");
                    }
                }
                else
                {
                    // ErrorMessage is null when the server did reply, so the response body is
                    // logged instead.
                    Logger.Error($"Upload failed: {response.StatusCode} - {response.ErrorMessage ?? response.Content}");

                    throw new Exception($"Upload failed: {response.StatusCode} - {response.ErrorMessage ?? response.Content}");
                }
            }
            catch (ArgumentException argEx)
            {
                Logger.Error($"Argument error: {argEx.Message}");

                return null;
            }
            catch (FileNotFoundException fnfEx)
            {
                Logger.Error($"File error: {fnfEx.Message}");

                return null;
            }
            catch (Exception ex)
            {
                Logger.Error($"An unexpected error occurred: {ex.Message}");
                
                return null;
            }
        }
    }
}
