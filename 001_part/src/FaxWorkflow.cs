/*
 * Runs an interactive end-to-end fax job from the console. It picks a server, reads a fax number
 * and an optional document path, gets an OAuth token, uploads the document if one was given, sends
 * the fax, polls until the status is Completed, and then downloads the result as a PDF. The steps
 * must run in that order: the token feeds every call after it, the upload's document id and file
 * name feed the send, and the send's message id feeds polling and retrieval. Each step logs
 * through log4net and echoes progress to the console. Any failure throws, and Main's catch ends
 * the process with exit code 1 through HandleError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using GalviTix;
using GetOAuthDLL;
using FaxRetrieveDLL;
using FaxSendDLL;
using FaxStatDLL;
using FaxUploadDocDLL;
using log4net;
using log4net.Config;
using Newtonsoft.Json.Linq;

namespace AllIn1
{
    public class FaxWorkflow
    {
        /// <summary>
        /// A single logger shared by every static method here and by the nested ServerConfig
        /// constructor.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FaxWorkflow));

        /// <summary>
        /// List order sets the menu numbering in GetServerConfig, so entry 1 is index 0. The
        /// FAX_SERVER_1 and FAX_SERVER_2 environment variables override the base URLs, while client
        /// ids and secrets come from the literals here.
        /// </summary>
        private static readonly List<ServerConfig> Servers = new()
        {
            new ServerConfig(Environment.GetEnvironmentVariable("FAX_SERVER_1") ?? "http://10.20.50.113", "YOUR_CLIENT_ID_1", "YOUR_CLIENT_SECRET_1"),
            new ServerConfig(Environment.GetEnvironmentVariable("FAX_SERVER_2") ?? "https://10.20.50.119", "YOUR_CLIENT_ID_2", "YOUR_CLIENT_SECRET_2")
        };

        /// <summary>
        /// With these two values, polling waits up to 100 × 10 000 ms = 1 000 s, about 16.7
        /// minutes, plus request time, before it times out.
        /// </summary>
        private const int StatusPollIntervalMs = 10000;
        private const int MaxPollAttempts = 100;

        public static async Task Main()
        {
            // Initialize log4net
            var repo = LogManager.GetRepository(Assembly.GetEntryAssembly());
            // The config file path is relative to the current working directory. Configuration
            // happens before the first Info call so that Main's own log lines use it.
            XmlConfigurator.Configure(repo, new FileInfo("log4net.config"));

            Logger.Info("Application started: AllIn1 Main");

            try
            {
                // Step 1: Prompt for server selection
                Logger.Info("Prompting user to select server configuration");
                ServerConfig config = GetServerConfig();
                // An invalid menu choice returns null, and Main ends here without throwing, so
                // HandleError is not called.
                if (config == null)
                {
                    Logger.Warn("No server configuration selected, exiting");
                    return;
                }
                Logger.Info($"Selected server: {config.BaseUrl}");

                // Step 1.5: Prompt for recipient fax number
                Logger.Info("Prompting user for recipient fax number");
                string recipientFaxNumber = GetRecipientFaxNumber();
                if (string.IsNullOrEmpty(recipientFaxNumber))
                {
                    Logger.Warn("No recipient fax number provided, exiting");
                    return;
                }
                Logger.Info($"Recipient fax number: {recipientFaxNumber}");

                // Step 1.75: Prompt for document path
                Logger.Info("Prompting user for document path");
                // An empty string means no document, which makes Step 3 skip the upload.
                string faxBodyPath = GetDocumentPath();
                Logger.Info($"Document path: {(string.IsNullOrEmpty(faxBodyPath) ? "None (cover page only)" : faxBodyPath)}");

                // Step 2: Get OAuth token
                Logger.Info("Retrieving OAuth token");
                Console.WriteLine("Retrieving OAuth token...");
                // A null token aborts the run by throwing into the catch below.
                string? oauthToken = await new OAuthGetToken(config.BaseUrl).GetTokenAsync(config.ClientId, config.ClientSecret);
                if (oauthToken == null)
                {
                    Logger.Error("Failed to retrieve OAuth token");
                    throw new InvalidOperationException("Failed to retrieve OAuth token.");
                }
                Logger.Info("OAuth token retrieved");
                // Prints ten characters starting at index 7 as a partial token. A token shorter
                // than 17 characters makes Substring throw ArgumentOutOfRangeException, which is
                // handled by the catch below.
                Console.WriteLine($"    OAuth Token: ...{oauthToken.Substring(7, 10)}...");

                // Step 3: Upload document (if provided)
                string? docId = null;
                string? fileName = null;
                // docId and fileName stay null unless an upload happens here.
                if (!string.IsNullOrEmpty(faxBodyPath))
                {
                    Logger.Info($"Uploading document: {faxBodyPath}");
                    Console.WriteLine($"Uploading document... {faxBodyPath}");
                    JObject? uploadResult = await FaxUploader.UploadFaxAsync(config.BaseUrl, oauthToken, faxBodyPath);
                    if (uploadResult == null)
                    {
                        Logger.Error("Document upload failed");
                        throw new InvalidOperationException("Document upload failed.");
                    }

                    // Extract docId and fileName
                    var firstDoc = uploadResult["data"]?.First;
                    // Takes the first element of the "data" array. Its "id" is required and aborts
                    // the run if missing, while "fileName" is optional and falls back to an empty
                    // string.
                    docId = firstDoc?["id"]?.ToString();
                    if (docId == null)
                    {
                        Logger.Error("Document ID not found in upload result");
                        throw new InvalidOperationException("Document ID not found.");
                    }
                    fileName = firstDoc?["fileName"]?.ToString() ?? string.Empty;
                    Logger.Info($"Document uploaded successfully. Doc ID: {docId}, FileName: {fileName}");

                    Console.WriteLine($"    Doc Upload Status: {uploadResult["status"]}");
                    Console.WriteLine($"    Doc ID: {docId}");
                }
                else
                {
                    Logger.Info("No document provided, skipping upload");
                    Console.WriteLine("No document provided, skipping upload and fax send.");
                }

                // Step 4: Send fax
                Logger.Info("Sending fax");
                Console.WriteLine("Sending fax...");
                // Null docId and fileName are passed as empty strings, so a run without a document
                // sends "" for both.
                JObject? faxResult = await FaxSendNow.SendFaxAsync(
                    config.BaseUrl,
                    oauthToken,
                    recipientFaxNumber,
                    docId ?? string.Empty,
                    fileName ?? string.Empty
                );
                if (faxResult == null)
                {
                    Logger.Error("Fax sending failed");
                    throw new InvalidOperationException("Fax sending failed.");
                }

                // Extract messageId
                string? messageId = faxResult["data"]?["messageID"]?.ToString();
                // The id is read from data.messageID with this exact casing. A missing key, or a
                // missing data object, throws here.
                if (messageId == null)
                {
                    Logger.Error("Message ID not found in fax result");
                    throw new InvalidOperationException("Message ID not found.");
                }

                Logger.Info($"Fax sent successfully. Message ID: {messageId}, Status: {faxResult["status"]}");
                Console.WriteLine($"    Message Status: {faxResult["status"]}");
                Console.WriteLine($"    Message No: {faxResult["data"]?["messageNo"]}");
                Console.WriteLine($"    Message ID: {messageId}");

                // Step 5: Poll fax status
                Logger.Info($"Starting fax status polling for Message ID: {messageId}");
                // Retrieval depends on polling reaching Completed. A polling failure or timeout
                // throws, so Step 6 is never reached.
                await PollFaxStatusAsync(config.BaseUrl, oauthToken, messageId);

                // Step 6: Retrieve fax details
                Logger.Info($"Retrieving fax details for Message ID: {messageId}");
                await RetrieveFaxDetailsAsync(config.BaseUrl, oauthToken, messageId);
            }
            catch (Exception ex)
            {
                Logger.Error($"An error occurred in AllIn1: {ex.Message}", ex);
                HandleError($"An error occurred: {ex.Message}");
            }
            finally
            {
                Logger.Info("Application exiting: AllIn1 Main");
            }
        }

        /// <summary>
        /// Fetches the message details up to MaxPollAttempts times and returns as soon as the first
        /// transaction reports Completed. A null reply stops polling at once with an exception, and
        /// running out of attempts throws TimeoutException.
        /// </summary>
        private static async Task PollFaxStatusAsync(string baseUrl, string oauthToken, string messageId)
        {
            Logger.Info($"Polling fax status for Message ID: {messageId}");
            Console.WriteLine("Checking fax status...");

            for (int attempt = 0; attempt < MaxPollAttempts; attempt++)
            {
                Logger.Debug($"Polling attempt {attempt + 1}/{MaxPollAttempts}");
                var faxStatus = await FaxDetails.GetFaxDetailsAsync(baseUrl, oauthToken, messageId);
                if (faxStatus == null)
                {
                    Logger.Error("Failed to retrieve fax status");
                    throw new InvalidOperationException("Failed to retrieve fax status.");
                }

                // If data, transactions, the first transaction or its transactionStatusDef is
                // missing, the status becomes "Unknown". That never equals Completed, so polling
                // goes on.
                string? status = faxStatus["data"]?["transactions"]?.FirstOrDefault()?["transactionStatusDef"]?.ToString() ?? "Unknown";
                Logger.Info($"Fax status: {status} (Attempt {attempt + 1})");
                Console.WriteLine($"    Message Status: {status} ({DateTime.Now:yyyy-MM-dd HH:mm:ss})");

                // The comparison ignores case, so "COMPLETED" or "completed" also ends polling.
                if (string.Equals(status, "Completed", StringComparison.OrdinalIgnoreCase))
                {
                    Logger.Info("Fax status polling completed successfully");
                    return;
                }

                // The delay comes after each non-Completed result, including the last attempt, so
                // a timeout is reported only after the final wait.
                await Task.Delay(StatusPollIntervalMs);
            }

            Logger.Error("Fax status polling timed out");
            throw new TimeoutException("Fax status polling timed out.");
        }

        private static async Task RetrieveFaxDetailsAsync(string baseUrl, string oauthToken, string messageId)
        {
            // The timestamp has one-second resolution, so two runs in the same second produce the
            // same file name.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            // The output directory is fixed to C:\temp and is not created here.
            string filePath = $@"C:\temp\FaxImageOriginal_{timestamp}.pdf";
            Logger.Info($"Attempting to retrieve fax details to: {filePath}");
            // The helper reports only success or failure; false aborts the run with an exception.
            bool success = await FaxRetImage.GetFaxDetailsAsync(baseUrl, oauthToken, messageId, filePath);
            if (success)
            {
                Logger.Info($"Fax details retrieved successfully: {filePath}");
                Console.WriteLine($"    Fax details retrieved: {filePath}");
            }
            else
            {
                Logger.Error("Failed to retrieve fax details");
                throw new InvalidOperationException("Failed to retrieve fax details.");
            }
        }

        /// <summary>
        /// Lists the servers with 1-based numbers and accepts only an integer from 1 to
        /// Servers.Count. For example, with two servers "2" returns Servers[1], while "0", "3",
        /// "abc" or end of input return null.
        /// </summary>
        private static ServerConfig? GetServerConfig()
        {
            Logger.Info("Prompting user to select server configuration");
            Console.WriteLine("Please choose a server:");
            for (int i = 0; i < Servers.Count; i++)
            {
                Console.WriteLine($"{i + 1}. {Servers[i].BaseUrl}");
            }
            Console.Write($"Enter your choice (1-{Servers.Count}): ");
            string? input = Console.ReadLine();
            Logger.Debug($"User input for server selection: {input}");

            if (int.TryParse(input, out int choice) && choice >= 1 && choice <= Servers.Count)
            {
                Logger.Info($"Selected server configuration: {Servers[choice - 1].BaseUrl}");
                return Servers[choice - 1];
            }

            Logger.Warn("Invalid server selection");
            Console.WriteLine("Invalid selection.");
            return null;
        }

        /// <summary>
        /// The input is trimmed, so whitespace-only input counts as empty. Empty input, or null at
        /// end of input, throws ArgumentException instead of returning null, which reaches Main's
        /// catch and exits with code 1.
        /// </summary>
        private static string? GetRecipientFaxNumber()
        {
            Logger.Info("Prompting user for recipient fax number");
            Console.Write("Enter recipient's fax number: ");
            string? faxNumber = Console.ReadLine()?.Trim();
            Logger.Debug($"User input for fax number: {faxNumber}");

            if (string.IsNullOrEmpty(faxNumber))
            {
                Logger.Warn("Empty or null fax number provided");
                throw new ArgumentException("Fax number cannot be empty.");
            }

            Logger.Info($"Recipient fax number entered: {faxNumber}");
            return faxNumber;
        }

        /// <summary>
        /// Never returns null: end of input and whitespace both become an empty string, which Main
        /// treats as sending a cover page only.
        /// </summary>
        private static string GetDocumentPath()
        {
            Logger.Info("Prompting user for document path");
            Console.Write("Enter path for attached doc, or Enter for cover page: ");
            string path = Console.ReadLine()?.Trim() ?? string.Empty;
            Logger.Debug($"User input for document path: {path}");
            return path;
        }

        /// <summary>
        /// Environment.Exit(1) ends the whole process with a nonzero exit code right after logging
        /// and printing the message.
        /// </summary>
        private static void HandleError(string message)
        {
            Logger.Error($"Error handled: {message}");
            Console.WriteLine($"❌ {message}");
            Environment.Exit(1);
        }

        /// <summary>
        /// An immutable set of connection details; its properties are set only in the constructor.
        /// ToString returns just the base URL.
        /// </summary>
        private class ServerConfig
        {
            public string BaseUrl { get; }
            public string ClientId { get; }
            public string ClientSecret { get; }

            public ServerConfig(string baseUrl, string clientId, string clientSecret)
            {
                BaseUrl = baseUrl;
                ClientId = clientId;
                ClientSecret = clientSecret;
                // The debug line includes the base URL and client id but not the secret.
                Logger.Debug($"Initialized ServerConfig: BaseUrl={baseUrl}, ClientId={clientId}");
            }

            public override string ToString() => BaseUrl;
        }
    }
}
