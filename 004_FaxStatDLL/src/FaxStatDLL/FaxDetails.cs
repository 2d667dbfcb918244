/*
 * Sends a fax message ID to a server's /api/message/details endpoint and returns the parsed JSON
 * reply, or null on any failure. Logging is configured, inputs are checked, the POST request is
 * built and sent, and each attempt of the first transaction is logged before the reply is
 * returned. Failures are reported through log4net rather than thrown.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using log4net;
using log4net.Config;
using log4net.Repository;

namespace FaxStatDLL
{
    public class FaxDetails
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(FaxDetails));
        /// <summary>
        /// Callers must check for null: bad input, HTTP errors, empty bodies and caught exceptions
        /// all end in a null result.
        /// </summary>
        public static async Task<JObject> GetFaxDetailsAsync(string serverIp, string accessToken, string messageId)
        {
            // Reloads log4net from log4net.config, resolved against the current working directory,
            // on every call and before any log line is written.
            ILoggerRepository? logRepository = LogManager.GetRepository(System.Reflection.Assembly.GetEntryAssembly());
            XmlConfigurator.Configure(logRepository, new FileInfo("log4net.config"));

            Logger.Info("Starting FaxDetails.GetFaxDetailsAsync");
            Logger.Debug($"Input parameters: serverIp={serverIp}, messageId={messageId}, accessToken=(hidden)");

            // The inputs are checked in order, so only the first null or empty one is logged
            // before returning, and no request is sent.
            if (string.IsNullOrEmpty(serverIp))
            {
                Logger.Error("Server IP is null or empty");
                return null;
            }

            if (string.IsNullOrEmpty(accessToken))
            {
                Logger.Error("Access token is null or empty");
                return null;
            }

            if (string.IsNullOrEmpty(messageId))
            {
                Logger.Error("Message ID is null or empty");
                return null;
            }

            // Initialize RestClient
            Logger.Debug("Initializing RestClient");
            // This runs before the try block, so anything thrown while building the client or
            // request reaches the caller instead of becoming null.
            var client = new RestClient(serverIp);

            // Create POST request
            Logger.Debug("Creating POST request to /api/message/details");
            var request = new RestRequest("/api/message/details", Method.Post);

            // Add headers
            Logger.Debug("Adding request headers");
            request.AddHeader("Authorization", "Bearer " + accessToken);
            request.AddHeader("Content-Type", "application/json");

            // Construct JSON body
            Logger.Debug("Constructing request body");
            // Serializes to {"messageId":"<id>"}.
            var body = new { messageId = messageId };
            string jsonBody = JsonConvert.SerializeObject(body);
            Logger.Debug("Request body serialized");

            // Add body to request
            Logger.Debug("Adding JSON body to request");
            // Naming the parameter with the content type and using RequestBody sends jsonBody as
            // the raw request body.
            request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);

            try
            {
                // Send async request
                Logger.Info("Sending fax details request");
                // HTTP error statuses come back as a response with IsSuccessful false rather than
                // as an exception.
                RestResponse faxStatusResponse = await client.ExecuteAsync(request);
                if (faxStatusResponse.IsSuccessful)
                {
                    if (string.IsNullOrEmpty(faxStatusResponse.Content))
                    {
                        Logger.Error("No content received in response");
                        return null;
                    }
                    Logger.Info("Parsing response content");
                    // A body that is not a JSON object makes Parse throw, and the catch below
                    // turns that into null.
                    JObject faxResponse = JObject.Parse(faxStatusResponse.Content);
                    Logger.Info($"Fax details retrieved successfully. Status: {faxStatusResponse.StatusCode}, Content length: {faxStatusResponse.Content.Length}");

                    // Log the fax agent attempts
                    var attempts = faxResponse["data"]?["transactions"]?.FirstOrDefault()?["attempts"] ?? new JArray();
                    // Only the first transaction's attempts are logged; if data, transactions or
                    // attempts is missing, the fallback empty JArray makes this loop run zero
                    // times.
                    foreach (var attempt in attempts)
                    {
                        Logger.Debug($"Fax attempt: AgentID={attempt["faxAgentID"]}, AttemptNo={attempt["attemptNo"]}, TransmitStatus={attempt["transmitStatusDef"]}");
                    }
                    return faxResponse;
                }
                else
                {
                    Logger.Warn($"Fax details request failed. Status: {faxStatusResponse.StatusCode}");
                    // Only 404 and 500 get specific messages, and every other failure, including a
                    // transport error with no HTTP status, logs StatusDescription.
                    switch (faxStatusResponse.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            Logger.Error("Fax not found for the provided Message ID");
                            break;
                        case HttpStatusCode.InternalServerError:
                            Logger.Error("Server error occurred");
                            break;
                        default:
                            Logger.Error($"Unexpected error: {faxStatusResponse.StatusDescription}");
                            break;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception while retrieving fax details: {ex.Message}", ex);
                return null;
            }
            finally
            {
                // Runs on every exit from the try block, but not on the validation returns above
                // it.
                Logger.Debug("Completed FaxDetails.GetFaxDetailsAsync");
            }
        }
    }
}
