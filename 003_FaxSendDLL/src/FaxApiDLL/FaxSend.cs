/*
 * Sends a single fax request to a REST server and returns the server's parsed JSON reply. The one
 * static method works in a fixed order: it builds a client on the given base address, adds the
 * headers and bearer token, attaches an anonymous payload as the JSON body, and then executes the
 * request. A non-success status, an empty body, or an exception during the send or parse writes to
 * the console and returns null, so callers must check for null.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using Newtonsoft.Json.Linq;

namespace GalviTix
{
    public class FaxSend
    {
        /// <summary>
        /// The access token goes into the Authorization header exactly as it is passed in.
        /// </summary>
        public static async Task<JObject> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber)
        {
            var client = new RestClient(serverIp);

            //Request URL
            var request = new RestRequest($"/api/message/send/", Method.Post);

            request.AddHeader("Cache-Control", "no-cache");
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"Bearer {accessToken}");

            // The property names of this anonymous object become the JSON keys as written, so
            // renaming one changes what the server receives. The subject and cover text are
            // stamped with the local time of the call.
            var faxPayload = new
            {
                messageData = new
                {
                    UserName = "FaxSendAPI",
                    SenderName = "Laid-Back Faxing",
                    Subject = $"Fax Sent via API - {DateTime.Now}",
                    CoverPageContent = $"Sent via API\r\n                    Thanks for using Laid-Back Faxing\r\n                    {DateTime.Now}",
                    BillingCode = "",
                    Tag = "",
                    Resolution = 70,
                    ExportImageOnComplete = false,
                    RetrySend = true,
                    SendImmediate = true,
                    Attachments = new object[] { },

                    Recipients = new[]
                    {
                        new
                        {
                            // Only the fax number comes from the caller, and the other recipient
                            // fields are fixed.
                            Name = "Recipient One",
                            FaxNumber = recipientFaxNumber,
                            IsVoiceAlert = true,
                            Email = "recipient.one@mail.example"
                        }
                    },
                    CoverPages = new[]
                    {
                        new
                        {
                            Name = "DefaultFaxCoverPage",
                            Content = "",
                            Primary = false
                        }
                    },
                    UploadedFileInfo = new object[] { }
                }
            };


            request.AddParameter("application/json", faxPayload, ParameterType.RequestBody);

            try 
            { 
                var faxResponse = await client.ExecuteAsync(request);
                // A successful reply with an empty body also counts as a failure, because parsing
                // an empty string would throw.
                if (faxResponse.IsSuccessful && !string.IsNullOrEmpty(faxResponse.Content))
                {
                    return JObject.Parse(faxResponse.Content);
                }
                else
                {
                    Console.WriteLine($"❌ Fax send failed: {faxResponse.StatusCode}");
                    Console.WriteLine(faxResponse.ErrorMessage ?? "No error details 2");
                    Console.WriteLine("Server IP " + serverIp);
                    return null;
                }
            }
            catch(Exception ex) 
            {
                Console.WriteLine("🚨 Exception while sending fax: " + ex.Message);
                return null; 
            }

        }
    }
}
