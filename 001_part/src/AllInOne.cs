/*
 * Sends one fax request to a fax server's REST API and hands back the server's JSON reply.
 * SendFaxAsync builds a RestSharp POST with a bearer token and a fixed JSON payload in which only
 * the recipient number comes from the caller. It returns the parsed response object on success. On
 * a non-success status or any exception it prints a console message and returns null, so callers
 * only have to check for null.
 */
using GalviTix;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Threading.Tasks;

namespace GalviTix
{
    public class FaxSend
    {
        public static async Task<JObject> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber)
        {
            var client = new RestClient(serverIp);
            var request = new RestRequest("/api/message/send/", Method.Post);

            // Add headers
            request.AddHeader("Cache-Control", "no-cache");
            request.AddHeader("Content-Type", "application/json");
            // The token is prefixed with "Bearer ", so callers pass the raw token without the
            // scheme word.
            request.AddHeader("Authorization", "Bearer " + accessToken);

            // Add JSON body
            var faxPayload = new
            {
                pushData = new
                {
                    fileName = "FaxSendAPI",
                    fromName = "Laid-Back Faxing",
                    subject = $"Fax Sent via API - {DateTime.Now}",
                    message = $@"Sent via API
                    Thanks for using Laid-Back Faxing
                    {DateTime.Now}",
                    fromMachineNumber = "",
                    sendDate = "",
                    resolution = 70,
                    coverPage = false,
                    retainAttachment = true,
                    includeLogoInCoverPage = true,
                    attachmentFiles = new object[] { },
                    recipients = new[]
                    {
                new
                {
                        recipientName = "Recipient One",
                        phonenoOrEmail = recipientFaxNumber,
                        cover = true,
                        recepientEmail = "recipient.one@mail.example"
                    }
                },
                    coverPages = new[]
                    {
                new
                {
                        coverName = "Default CoverPage",
                        templateId = "",
                        cover = false
                    }
                },
                    bodyFaxes = new object[] { }
                }
            };

            // RestSharp serializes the anonymous object to JSON using the property names exactly
            // as written. The attachment and body arrays are empty, so the request names no
            // document.
            request.AddParameter("application/json", faxPayload, ParameterType.RequestBody);

            try
            {
                var response = await client.ExecuteAsync(request);

                // A reply with a success status whose body is not valid JSON makes JObject.Parse
                // throw, and the catch below turns that into a null result as well.
                if (response.IsSuccessful)
                {
                    return JObject.Parse(response.Content);
                }
                else
                {
                    Console.WriteLine($"❌ Fax send failed: {response.StatusCode}");
                    Console.WriteLine(response.ErrorMessage ?? "No error details");
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reduced to their message on the console. The caller cannot tell a
                // transport error from an HTTP failure, because both give null.
                Console.WriteLine("🚨 Exception while sending fax: " + ex.Message);
                return null;
            }
        }
    }
}
