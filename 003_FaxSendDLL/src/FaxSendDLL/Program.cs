/*
 * Sends one fax request to a message server over HTTP and returns the server's JSON reply as a
 * JObject. SendFaxAsync loads the logging settings, checks its three required arguments, and
 * builds a bearer-authenticated POST whose JSON body names one recipient, a cover page and an
 * optional extra document. It then executes the request. Missing input, a non-success status, or
 * an exception while sending or parsing all end in a log entry and a null result rather than a
 * thrown error. LogError adds the status, error text and response body for unsuccessful replies.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Net;
using System.Linq;
using System.Threading.Tasks;

namespace FaxSendDLL
{
    public class FaxSendNow
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FaxSendNow));

        public static async Task<JObject> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber, string cpName, string cpPath)
        {
            // Configure log4net at the start
            var logRepository = LogManager.GetRepository(Assembly.GetEntryAssembly());
            // The config file is reloaded on every call, before the first log line, so that line
            // already follows the file's levels and appenders; the relative path resolves against
            // the process's current directory.
            XmlConfigurator.Configure(logRepository, new FileInfo("log4net.config"));

            Logger.Info("Starting FaxSendNow.SendFaxAsync");
            // The token is left out of the parameter dump on purpose, so it never reaches the log
            // files.
            Logger.Debug($"Input parameters: serverIp={serverIp}, recipientFaxNumber={recipientFaxNumber}, cpName={cpName}, cpPath={cpPath}, accessToken=[redacted]");

            // serverIp later becomes the client's base address and is also written into the fax
            // subject and message text.
            if (string.IsNullOrEmpty(serverIp))
            {
                Logger.Error("Server IP is null or empty");
                // Callers must treat null as failure, because no exception escapes for bad input.
                return null;
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                Logger.Error("Access token is null or empty");
                return null;
            }

            if (string.IsNullOrEmpty(recipientFaxNumber))
            {
                Logger.Error("Recipient fax number is null or empty");
                return null;
            }

            // Initialize RestClient
            Logger.Debug("Initializing RestClient");
            var client = new RestClient(serverIp);
            Logger.Debug("Creating POST request to /api/message/send/");
            // The relative path is combined with the base address given to the client.
            var request = new RestRequest("/api/message/send/", Method.Post)
            {
                RequestFormat = DataFormat.Json
            };

            Logger.Debug("Adding request headers");
            request.AddHeader("Cache-Control", "no-cache");
            request.AddHeader("Authorization", $"Bearer {accessToken}");

            Logger.Debug("Constructing fax payload");
            var faxPayload = new
            {
                options = new
                {
                    async = "FaxSendAPI",
                    csid = "Laid-Back Faxing",
                    subject = $"Fax Sent via API - {serverIp} {DateTime.Now}",
                    message = $@"Sent via API
                    Thanks for using Laid-Back Faxing
                    {serverIp}
                    {DateTime.Now}",
                    billingCode = "",
                    option = "",
                    priority = 70,
                    cancelOnBusy = false,
                    convertToTiff = true,
                    smartCoverPage = true,
                    customData = new[]
                    {
                        new { key = "api tracking", value = "api tracking" }
                    },
                    recipients = new[]
                    {
                        new
                        {
                            name = "Recipient One",
                            faxNumber = recipientFaxNumber,
                            invalid = true,
                            email = "notify@mailhost.example"
                        }
                    },
                    documents = new[]
                    {
                        new { name = "Default CoverPage", blobURL = "", smartCoverPage = true },
                        cpPath != null ? new { name = cpName, blobURL = cpPath, smartCoverPage = false } : null
                    }.Where(doc => doc != null),
                    attachments = new object[] { }
                }
            };
            Logger.Debug("Fax payload constructed");

            Logger.Debug("Adding JSON body to request");
            // The anonymous object is serialized as the request body, so its property names become
            // the JSON field names.
            request.AddJsonBody(faxPayload);

            try
            {
                Logger.Info("Sending fax request");
                var faxResponse = await client.ExecuteAsync<RestResponse>(request);

                if (faxResponse.IsSuccessful)
                {
                    // A successful reply may carry no body. Coalescing keeps the length log
                    // working, but parsing an empty string throws, and the catch below then turns
                    // that into null.
                    var content = faxResponse.Content ?? string.Empty;
                    Logger.Info($"Fax request successful. Status: {faxResponse.StatusCode}, Content length: {content.Length}");
                    return JObject.Parse(content);
                }
                else
                {
                    Logger.Warn($"Fax request failed. Status: {faxResponse.StatusCode}");
                    LogError(faxResponse);
                    return null;
                }
            }
            catch (Exception ex)
            {
                // This one handler covers transport errors and JSON parse failures alike.
                Logger.Error($"Exception while sending fax: {ex.Message}", ex);
                return null;
            }
            finally
            {
                // Runs on the success, failure and exception paths, but not for the input checks
                // that return before the try block.
                Logger.Debug("Completed FaxSendNow.SendFaxAsync");
            }
        }

        /// <summary>
        /// The body is logged only at Debug level, so error logs stay short unless verbose logging
        /// is enabled.
        /// </summary>
        private static void LogError(RestResponse faxResponse)
        {
            Logger.Error($"Fax send failed: StatusCode={faxResponse.StatusCode}, ErrorMessage={faxResponse.ErrorMessage ?? "No error details available"}");
            if (!string.IsNullOrEmpty(faxResponse.Content))
            {
                Logger.Debug($"Response content: {faxResponse.Content}");
            }
        }
    }
}
