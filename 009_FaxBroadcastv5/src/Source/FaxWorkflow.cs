/*
 * Runs an interactive console workflow that collects server settings and a pasted OAuth token,
 * then sends one fax through FaxSend.SendFaxAsync. Main calls the steps in a fixed order:
 * configuration, token, send. It stops with a message as soon as a step returns null or an empty
 * token. Every prompt goes through GetUserInputAsync, which reads one console line.
 * GetFaxStatusAsync and GetMessageDetailsAsync poll a message-detail endpoint once per second
 * until its Status equals a fixed success text. The client ID and secret are carried in
 * ServerConfig, but only the base URL and the token reach the send call.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalviTix;

namespace AllIn1
{
    /// <summary>
    /// The class holds no state: every member is static, and data moves between steps only through
    /// return values.
    /// </summary>
    public class FaxWorkflow
    {
        // For managing server configuration
        private class ServerConfig
        {
            /// <summary>
            /// Values are stored as passed, without checks. SetupServerConfigurationAsync
            /// re-prompts until each one is non-empty.
            /// </summary>
            public ServerConfig(string baseUrl, string clientId, string clientSecret)
            {
                BaseUrl = baseUrl;
                ClientId = clientId;
                ClientSecret = clientSecret;
            }

            public string ClientId { get; }
            public string ClientSecret { get; }
            public string BaseUrl { get; }
        }

        /// <summary>
        /// Main workflow controller that executes the complete fax sending process
        /// </summary>
        public static async Task Main()
        {
            // One try wraps every step, so an exception escaping any of them prints its message
            // and stack trace and ends the workflow without rethrowing.
            try
            {
                Console.WriteLine("=================================");
                Console.WriteLine("ALL IN 1 Fax Workflow Starting...");
                Console.WriteLine("=================================");

                // Step 1: Setup server configuration
                var config = await SetupServerConfigurationAsync();
                if (config == null)
                {
                    Console.WriteLine("Failed to get server configuration. Exiting.");
                    return;
                }

                // Step 2: Authenticate and get OAuth token
                var oauthToken = await AuthenticateAndGetTokenAsync(config.BaseUrl, config.ClientId, config.ClientSecret);
                // AuthenticateAndGetTokenAsync returns null for an empty paste, so this check ends
                // the run before any HTTP call is made.
                if (string.IsNullOrEmpty(oauthToken))
                {
                    Console.WriteLine("Failed to authenticate. Exiting.");
                    return;
                }

                // Step 3: Send fax using interim API
                var messageDetails = await SendFaxAsync(config.BaseUrl, oauthToken, "aaaaaa");
                // The local SendFaxAsync turns both a failed request and any thrown exception into
                // null, so this one check covers every send failure.
                if (messageDetails == null)
                {
                    Console.WriteLine("Failed to send fax. Exiting.");
                    return;
                }

                Console.WriteLine("=================================");
                Console.WriteLine("All steps completed successfully!");
                Console.WriteLine("=================================");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Workflow error: {ex.Message}");
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Step 1: Get server configuration
        /// </summary>
        private static async Task<ServerConfig> SetupServerConfigurationAsync()
        {
            Console.WriteLine("Step 1: Server Configuration");
            
            // Ask for server details as described in documentation
            string baseUrl = "";
            string clientId = "";
            string clientSecret = "";
            
            // Each loop re-prompts until a non-empty line arrives. Whitespace-only input is
            // accepted, since only null and empty strings are rejected.
            while (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = await GetUserInputAsync("Please enter the server BASE URL (e.g., http://localhost:3035)");
            }
            
            while (string.IsNullOrEmpty(clientId))
            {
                clientId = await GetUserInputAsync("Please enter the client ID");
            }
            
            while (string.IsNullOrEmpty(clientSecret))
            {
                clientSecret = await GetUserInputAsync("Please enter the client secret");
            }
            
            Console.WriteLine($"Server: {baseUrl}");
            Console.WriteLine($"Client ID: {clientId}");
            // The secret is masked in the output while the client ID is echoed in full.
            Console.WriteLine("Client Secret: ********");
            // The token URL is only printed for the user; no request is made to it here.
            Console.WriteLine($"Token URL: {baseUrl}/oauth/token");

            // Return as object with properties
            return new ServerConfig(baseUrl, clientId, clientSecret);
        }

        /// <summary>
        /// Step 2: Authenticate and get OAuth token
        /// </summary>
        private static async Task<string> AuthenticateAndGetTokenAsync(string baseUrl, string clientId, string clientSecret)
        {
            Console.WriteLine("\nStep 2: Authentication");

            // Get OAuth token using the credentials
            Console.WriteLine("Getting OAuth token... (Go to SWAGGER PAGE, and run OAhuth/Token program with body, save the access key)");
            // No token request is sent from this code. The user obtains a token elsewhere and
            // pastes it, and the text is used unchanged as the bearer token.
            string oauthToken = await GetUserInputAsync("Please paste the OAuth token");
                      
            if (string.IsNullOrEmpty(oauthToken))
            {
                Console.WriteLine("Failed to get OAuth token.");
                return null;
            }
            
            Console.WriteLine("OAuth Token: ********");
            
            return oauthToken;
        }
        
        /// <summary>
        /// Step 3: Send fax
        /// </summary>
        private static async Task<JObject> SendFaxAsync(string baseUrl, string oauthToken, string recipientFaxNumber)
        {
            Console.WriteLine("\nStep 3: Sending Fax");
            Console.WriteLine($"Sending fax to {recipientFaxNumber} via {baseUrl}...");
            
            try
            {
                var result = await FaxSend.SendFaxAsync(baseUrl, oauthToken, recipientFaxNumber);
                // If MessageID is a plain value such as a string or number, the whole reply object
                // is returned. If it is a nested object, that inner object is returned instead. A
                // null result or a missing MessageID makes the indexing or ToObject call throw,
                // which the catch turns into null.
                return result["MessageID"] is JValue ? result : result["MessageID"].ToObject<JObject>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to send fax: {ex.Message}");
                return null;
            }
        }      
        
        /// <summary>
        /// Step 4: Check fax status (optional)
        /// </summary>
        private static async Task GetFaxStatusAsync(string baseUrl, string oauthToken, string messageId)
        {
            Console.WriteLine("\nStep 4: Checking Fax Status");
            
            // An empty or null ID returns at once, so no polling request is ever made without an
            // ID.
            if (string.IsNullOrEmpty(messageId))
            {
                Console.WriteLine("No message ID provided to check status.");
                return;
            }
            
            Console.WriteLine($"Checking status for message ID: {messageId}");

            // The loop has no attempt limit. It exits only once GetMessageDetailsAsync returns
            // true, and it waits one second after every check, including the successful one.
            bool pending = true;
            while (pending)
            {
                // Check status with specific message ID
                bool sent = await GetMessageDetailsAsync(baseUrl, oauthToken, messageId);

                if (sent) pending = false;
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Step 4: Get message status/details
        /// </summary>
        private static async Task<bool> GetMessageDetailsAsync(string baseUrl, string oauthToken, string messageId)
        {
            try
            {
                Console.WriteLine($"Getting message status...");
                
                // Create RestSharp client
                string url = $"{baseUrl}/api/fax/messagedetail?messageId={messageId}";
                var client = new RestClient(url);
                
                // Create GET request
                var request = new RestRequest();
                request.AddHeader("Authorization", $"Bearer {oauthToken}");

                // Send request
                var response = await client.ExecuteAsync(request);
                // The method blocks here until a key is pressed, so every poll waits on the user
                // before the response is inspected.
                Console.ReadKey();

                // Only status 200 counts. Any other code, even another 2xx, is logged and returns
                // false, so the caller polls again.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    Console.WriteLine($"Error retrieving message status: {response.StatusCode}");
                    return false;
                }
                
                // Parse the response
                JObject responseData = JObject.Parse(response.Content);
                
                // Display status information
                    
                Console.WriteLine($"Complete Status Response: {JsonConvert.SerializeObject(responseData, Formatting.Indented)}");
                
                // Status must equal this exact text under String.Equals, which is an ordinal,
                // case-sensitive comparison. Any other value, or a missing Status key, reads as
                // still pending.
                if (responseData.ContainsKey("Status") &&
                    responseData["Status"].ToString().Equals("Fax sent successfully"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Every exception becomes false, including a parse error from a non-object or null
                // body, so the polling loop keeps retrying.
                Console.WriteLine($"Failed to get message status: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Helper to get user input
        /// </summary>
        private static async Task<string> GetUserInputAsync(string prompt)
        {
            Console.WriteLine(prompt);
            Console.Write("> ");
            // Task.Yield lets the method hand control back to its caller first. The ReadLine that
            // follows still blocks the thread it resumes on.
            await Task.Yield(); // Async-friendly
            // ReadLine returns null at end of input, which callers treat the same as an empty
            // answer.
            return Console.ReadLine();
        }
    }
}
