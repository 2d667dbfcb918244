using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using GalviTix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AllIn1
{
    public class FaxWorkflow
    {
        private class ServerConfig
        {
            public string BaseUrl { get; }
            public string ClientId { get; }
            public string ClientSecret { get; }

            public override string ToString()
            {
                return $"ServerConfig(BaseUrl: {BaseUrl}, ClientId: {ClientId}, ClientSecret: {ClientSecret})";
            }
        }

        /// <summary>
        /// Order matters. The config file must exist before any token is requested, and the fax
        /// server lookup may replace the token before the fax is sent.
        /// </summary>
        public static async Task Main()
        {
            // Directly read the ip of the device where you wish to fax to from the environment
            string serverIp = Environment.GetEnvironmentVariable("HOST_IP");
            string clientId = "***";
            string clientSecret = "***";
            string faxRecpient = "***";

            // Step 1: Ensure the relative path is in the REDIR_PATH so it can be redircted
            // Step 2: Get CWD to help RELATIVE_PATH PARSING IN CLIENT-SIDE CSHARP
            string redirectPath = Environment.GetEnvironmentVariable("REDIR_PATH");
            string currentWorkingDirectory = Environment.CurrentDirectory;

            // Construct the config file path
            string configFilePath = Path.Combine(currentWorkingDirectory, redirectPath);

            // Check if the file exists
                if (!System.IO.File.Exists(configFilePath))
            {
                throw new Exception("Configuration file not found!");
            }

            // Get Access Token
            TokenGenerator tokenGenerator = new TokenGenerator();
            string accessToken = await tokenGenerator.GetTokenAsync(serverIp, clientId, clientSecret);
            if (string.IsNullOrEmpty(accessToken))
            {
                Console.WriteLine("Failed to get access token.");
                return;
            }


            // Call GetFaxServerAsync
            string oauthToken = null;
            // oauthToken stays null unless the callback is invoked.
            string faxBaseURL = await FaxUtil.GetFaxServerAsync(serverIp, clientId, clientSecret, oauth => oauthToken = oauth);
            // A null base URL does not end the run. Sending uses serverIp directly, and the later
            // status and log calls get faxBaseURL as null.
            if (faxBaseURL == null)
            {
                Console.WriteLine("Failed to get fax base URL!");
                // may return null because tls not enabled tls must be enabled to send fax
                // so skip the fax server configuration and try to send fax anyway
            }
            Console.WriteLine("Fax Base URL: " + faxBaseURL);
            Console.WriteLine("OAuth Token: " + (oauthToken != null ? "received" : "none"));

            // A token from the lookup takes precedence over the TokenGenerator one for sending,
            // status and log calls.
            if(oauthToken != null){
                accessToken = oauthToken;
            }

            // Send Fax
            JObject faxResponse = await FaxSend.SendFaxAsync(serverIp, accessToken, faxRecpient);
            if (faxResponse == null)
            {
                Console.WriteLine("Failed to send fax.");
                return;
            }
            // The JObject indexer yields null for a missing "id", so a response without it throws
            // here.
            string messageId = faxResponse["id"].ToString();
            Console.WriteLine($"Fax Message ID: {messageId}");

            // Wait for fax job completion (optional)
            await FaxUtil.LogTransmissionStatus(faxBaseURL, accessToken, messageId);

            // Retrieve job log
            await FaxUtil.RetrieveJobLog(faxBaseURL, accessToken, messageId);
        }
    }
}
