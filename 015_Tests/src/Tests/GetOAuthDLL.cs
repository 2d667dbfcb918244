/*
 * Fetches a token by posting client credentials as JSON to a fixed path on the configured server,
 * returning the reply body as raw text.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Json;

namespace GetOAuthDLL
{
    public class OAuthGetToken
    {
        private readonly string _baseUrl;

        public OAuthGetToken(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        public async Task<string> GetTokenAsync(string clientId, string clientSecret)
        {
            using (var httpClient = new HttpClient { BaseAddress = new Uri(_baseUrl) })
            {
                var requestData = new { clientId, clientSecret };
                // The leading slash makes this path replace any path already in the base URL.
                var response = await httpClient.PostAsJsonAsync("/Api/User/GetToken", requestData);
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
