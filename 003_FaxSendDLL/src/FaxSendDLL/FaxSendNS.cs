/*
 * Sends a fax through an HTTP API by posting one JSON message with bearer authorization, a single
 * recipient and one cover page. The send method builds and awaits the request and returns the
 * parsed JSON body on success. An unsuccessful response is reported to the console through the
 * logging helper, and an exception is reported by its message; both cases return null.
 */
using System;
using System.Threading.Tasks;
using RestSharp;
using Newtonsoft.Json.Linq;

namespace FaxSendDLL
{
    public class FaxSendNS
    {
        public static async Task<JObject?> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber, string cpName, string cpPath)
        {
            // serverIp is used as the client's base URL, and the relative API path is appended to
            // it.
            var client = new RestClient(serverIp);
            var request = new RestRequest("/api/message/send/", Method.Post)
            {
                RequestFormat = DataFormat.Json
            };

            request.AddHeader("Cache-Control", "no-cache");
            request.AddHeader("Authorization", $"Bearer {accessToken}");

            var faxPayload = new
            {
                data = new
                {
                    senderName = "FaxSendAPI",
                    senderCompany = "Laid-Back Faxing",
                    subject = $"Fax Sent via API - {DateTime.Now}",
                    message = $"Sent via API\r\nThanks for using Laid-Back Faxing\r\n{DateTime.Now}",
                    billingCode = "",
                    reference = "",
                    priority = 70,
                    isUrgent = false,
                    sendCoverPage = true,
                    notifyOnCompletion = true,
                    attachments = Array.Empty<object>(),
                    recipients = new[] { new { name = "Recipient One", faxNumber = recipientFaxNumber, isActive = true, company = "" } },
                    coverPages = new[] { new { name = cpName ?? "Default CoverPage", path = cpPath ?? "", isDefault = true } },
                    schedules = Array.Empty<object>()
                }
            };

            request.AddJsonBody(faxPayload);

            try
            {
                var faxResponse = await client.ExecuteAsync<RestResponse>(request);

                if (faxResponse.IsSuccessful)
                {
                    // A missing body becomes an empty string. Parsing it fails, as does parsing
                    // any body that is not a JSON object, and the catch below turns that failure
                    // into a null result.
                    var content = faxResponse.Content ?? string.Empty;
                    return JObject.Parse(content);
                }

                LogError(faxResponse);
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"🚨 Exception while sending fax: {ex.Message}");
                return null;
            }
        }

        private static void LogError(RestResponse faxResponse)
        {
            Console.WriteLine($"❌ Fax send failed: {faxResponse.StatusCode}");
            // Falls back to fixed text when the response has no error message.
            Console.WriteLine(faxResponse.ErrorMessage ?? "No error details available");
        }
    }
}
