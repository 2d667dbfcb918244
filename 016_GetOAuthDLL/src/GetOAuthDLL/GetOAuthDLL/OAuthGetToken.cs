/*
 * Fetches an OAuth access token with the client-credentials grant by posting form fields to the
 * "oauth/token" path under a base URL, and keeps it in memory until shortly before it expires.
 * GetTokenAsync checks its arguments, returns the cached token while its expiry is ahead, and
 * otherwise makes one HTTP call, parses the JSON reply and stores the new token and expiry on the
 * instance. Each failure path logs and returns null instead of throwing.
 */
using System;
using System.Threading.Tasks;
using log4net;
using RestSharp;
using Newtonsoft.Json.Linq;
namespace GetOAuthDLL
{
    public class OAuthGetToken
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OAuthGetToken));
        private readonly string _baseUrl;

        /// <summary>
        /// These two fields are the cache shared by every call on this instance; it holds one token
        /// and is not keyed by client ID, so the cached token is returned for whatever credentials
        /// are passed until it expires. The empty string and MinValue make the first call go to the
        /// server.
        /// </summary>
        private string _cachedToken = "";
        private DateTime _tokenExpiration = DateTime.MinValue;

        public OAuthGetToken(string baseUrl)
        {
            _baseUrl = baseUrl ?? throw new ArgumentNullException(nameof(baseUrl));
        }

        public async Task<string> GetTokenAsync(string clientId, string clientSecret)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                Logger.Warn("Client ID cannot be null or empty.");
                return null;
            }
            if (string.IsNullOrWhiteSpace(clientSecret))
            {
                Logger.Warn("Client Secret cannot be null or empty.");
                return null;
            }

            // Reuse cached token if still valid
            if (!string.IsNullOrEmpty(_cachedToken) && DateTime.UtcNow < _tokenExpiration)
            {
                Logger.Info("🔄 Reusing cached access token.");
                return _cachedToken;
            }

            // Logs at most the first five characters of the client ID, and fewer when the ID is
            // shorter; the secret is not logged.
            Logger.Info($"Getting new access token for Server {_baseUrl} Client ID: {clientId.Substring(0, Math.Min(5, clientId.Length))}....");

            var client = new RestClient(_baseUrl);

            // Form body params — NOT JSON
            var request = new RestRequest("oauth/token", Method.Post)
                .AddHeader("Content-Type", "application/x-www-form-urlencoded")
                .AddParameter("client_id", clientId)
                .AddParameter("client_secret", clientSecret)
                .AddParameter("grant_type", "client_credentials");

            try
            {
                var response = await client.ExecuteAsync(request);

                if (response != null)
                {
                    Logger.Info($"Response Status: {(int)response.StatusCode} {response.StatusDescription}");
                    Logger.Debug("Response Content: " + response.Content);
                }

                if (response == null || !response.IsSuccessful)
                {
                    Logger.Error("Request failed.");
                    if (!string.IsNullOrEmpty(response.ErrorMessage))
                        Logger.Error("RestSharp error: " + response.ErrorMessage);
                    if (response.ErrorException != null)
                        Logger.Error($"Exception: {response.ErrorException}");
                    return null;
                }

                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    Logger.Warn("Empty response content.");
                    return null;
                }

                JObject json;
                try
                {
                    json = JObject.Parse(response.Content);
                }
                catch (Exception parseEx)
                {
                    Logger.Error("Failed to parse JSON response: " + parseEx.Message);
                    return null;
                }

                // A missing "access_token" key yields null through the ?. operator, which the
                // check below turns into a null return.
                var token = json["access_token"]?.ToString();
                if (string.IsNullOrEmpty(token))
                {
                    Logger.Warn("Access token not found in response JSON.");
                    return null;
                }

                // 600 seconds applies when "expires_in" is absent or empty; a present but
                // non-integer value makes TryParse set this to 0.
                int expiresInSeconds = 600; // fallback
                var expiresInValue = json["expires_in"]?.ToString();

                if (!string.IsNullOrEmpty(expiresInValue))
                {
                    int.TryParse(expiresInValue, out expiresInSeconds);
                }

                // Cache the token and expiration
                _cachedToken = token;
                // Expiry is moved 60 seconds early, so expires_in 3600 caches the token for 3540
                // seconds. A value of 60 or less, including 0 from a failed parse, puts expiry at
                // or before now, and the next call fetches a new token.
                _tokenExpiration = DateTime.UtcNow.AddSeconds(expiresInSeconds - 60); // Subtract 60s for safety buffer
                Logger.Info("Access token retrieved and cached.");
                return token;
            }
            catch (Exception ex)
            {
                // Catches exceptions from the request or any step in this block and logs only the
                // message.
                Logger.Error("Exception while requesting token: " + ex.Message);
                return null;
            }
        }
    }
}
