/*
 * Submits a fax job to a server's transaction endpoint over plain HTTP on port 4195 and reports
 * the outcome as a JSON object. SendFaxAsync builds a POST request carrying a bearer token, a JSON
 * body of fixed preset settings with a single recipient, and cpPath and cpName query parameters,
 * then turns the response into a JObject. Failures are never thrown: unsuccessful responses and
 * exceptions both come back as an object with an "error" key.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace FaxSendDLL
{
    public class FaxSendNow
    {
        public static async Task<JObject> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber, string cpName, string cpPath)
        {
            try
            {
                var client = new RestClient($"http://{serverIp}:4195/efolder/api/efolder/Transaction/SubmitFaxTransaction");
                var request = new RestRequest { Method = Method.Post };

                // Add authorization header
                request.AddHeader("Authorization", $"Bearer {accessToken}");

                // Ensure RecipientFAX is handled as a list of strings
                var recipientFaxNumbers = new[] { recipientFaxNumber };

                // Add body parameters as JSON
                var requestBody = new
                {
                    FaxPresetSetting = new
                    {
                        PaperSize = "A4",
                        PaperType = "文書",
                        EFaxResolution = "高画質",
                        EScanMode = "文字/写真",
                        Direction = "本",
                        Density = "自動(AE)",
                        Orientation = "縦",
                        Compression = "MH",
                        TiffInfoOutputMode = "単ページ",
                        EPreSendMode = "受話器によるダイヤル"
                    },
                    SenderFAX = "",
                    RecipientFAX = recipientFaxNumbers,
                    SignalType = "ダイヤル",
                    TelFAXSubject = "fax file",
                    MaxRetryCount = 3,
                    MaxDialTime = 90,
                    RetryInterval = 10,
                    Priority = 1,
                    ExpiredType = "0",
                    ExpiredValue = "1440"
                };

                // The anonymous object is serialized with Newtonsoft and sent as a raw string
                // body, so property names go out exactly as written; for example, RecipientFAX
                // becomes a one-element JSON array.
                var jsonBody = JsonConvert.SerializeObject(requestBody);
                request.AddStringBody(jsonBody, DataFormat.Json);
                // cpPath and cpName travel in the query string rather than in the JSON body.
                request.AddQueryParameter("cpPath", cpPath);
                request.AddQueryParameter("cpName", cpName);

                // Execute the request
                RestResponse response = await client.ExecuteAsync(request);

                if (response.IsSuccessful)
                {
                    // A success with empty content gets a made-up "message" object instead.
                    // Content that is not a JSON object makes JObject.Parse throw, and the catch
                    // below turns that into an error object.
                    return !string.IsNullOrEmpty(response.Content) ? JObject.Parse(response.Content) : new JObject { ["message"] = "Fax sent successfully, but no response data was received." };
                }
                else
                {
                    // Only ErrorMessage is returned here. The status code and response body are
                    // dropped, and a null message falls back to fixed text.
                    return new JObject { ["error"] = response.ErrorMessage ?? "Unknown error occurred when sending fax." };
                }

            }
            catch (Exception ex)
            {
                // Catching Exception means network failures, parse errors and cancellations all
                // return normally instead of propagating to the caller.
                return new JObject { ["error"] = $"An error occurred: {ex.Message}" };
            }
        }
    }
}
