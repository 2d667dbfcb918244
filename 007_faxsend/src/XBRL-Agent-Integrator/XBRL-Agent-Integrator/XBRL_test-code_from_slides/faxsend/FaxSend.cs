/*
 * Posts a fax request for one recipient to a remote HTTP endpoint and returns the parsed JSON
 * reply. SendFaxAsync builds an anonymous object holding the recipient and two fixed documents,
 * serializes it with Newtonsoft.Json and posts it with a bearer token. It then either parses the
 * success body into a JObject or throws with the error body as the message. The numbered console
 * lines trace how far a call got.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalviTix
{
    public class FaxSend
    {
        public static async Task<JObject> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber)
        {

            var client = new System.Net.Http.HttpClient();
            client.BaseAddress = new System.Uri(serverIp);
            // Every request from this client carries the token as an Authorization: Bearer header.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            Console.WriteLine("Sending fax: 1");
            // Fax API endpoint
            var faxApiEndpoint = $"{serverIp}/WelsaRix/api/Fax?API-version=none";
            Console.WriteLine("Sending fax: 1.2");

            // Fax document payload
            var faxRequest = new
            {
                recipientList = new[] { new { faxNumber = recipientFaxNumber } },
                documents = new[]
                {
                            new
                            {
                                // Each document pairs a type tag with fixed content held as a
                                // string, and the recipient list holds exactly one entry.
                                type = "txt",
                                data = "VGhpcyBpcyBhIGZheCB0ZXN0IGZyb20gRmF4Q29yZUFQSSBvbiAuTkVS1xuVGhlIHF1aWNrIGJyb3duIGZveCBqdW1wcyBvdmVyIHRoZSBsYXp5IGRvZy5cbg=="
                            },
                            new
                            {
                                type = "pdf",
                                data = "JVBERi0xLjQKJdPr6eEKMSAwIG9iago8PC9UeXBlL0NhdGFsb2cvUGFnZXMgMiAwIFI+PmVuZG9iagoyIDAgb2JqCjw8L1R5cGUvUGFnZXMvQ291bnQgMS9LaWRzWzMgMCBSXT4+ZW5kb2JqCjMgMCBvYmoKPDwvVHlwZS9QYWdlL1BhcmVudCAyIDAgUi9NZWRpYUJveFswIDAgNTk1IDg0Ml0vQ29udGVudHMgNCAwIFI+PmVuZG9iago0IDAgb2JqCjw8L0xlbmd0aCA1Mz4+CnN0cmVhbQpCVAovRjEgMTggVGYKMTAgMTAwMCBUZAooRG9jdW1lbnQ6IFRoaXMgaXMgYSBmYXggdGVzdCBmcm9tIEZheENvcmVBUEkgb24gLk5FVC4pIFRqCkVUCmVuZHN0cmVhbQplbmRvYmoKeHJlZgowIDUKMDAwMDAwMDAwMCA2NTUzNSBmIAowMDAwMDAwMDIxIDAwMDAwIG4gCjAwMDAwMDAwODIgMDAwMDAgbiAKMDAwMDAwMTQwMiAwMDAwMCBuIAowMDAwMDAwMTE2IDAwMDAwIG4gCnRyYWlsZXIKPDwvU2l6ZSA1L1Jvb3QgMSAwIFI+PgpzdGFydHhyZWYKcXJlZgowIDU="
                            }
                        }
            };

            // Property names of the anonymous objects become the JSON keys unchanged, so the
            // recipient is sent as recipientList[0].faxNumber.
            string jsonRequest = JsonConvert.SerializeObject(faxRequest);
            var requestContent = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

            Console.WriteLine("Sending fax: 1.5");
            // Send the Fax Request
            var faxResponse = await client.PostAsync(faxApiEndpoint, requestContent);
            Console.WriteLine($"Sending fax: 2, faxResponse.IsSuccessStatusCode: {faxResponse.IsSuccessStatusCode}");

            // Any 2xx status counts as success, and every other status leads to the exception
            // branch.
            if (faxResponse.IsSuccessStatusCode)
            {

                Console.WriteLine("Sending fax: 2.1");
                string faxResponseText = await faxResponse.Content.ReadAsStringAsync();
                // JObject.Parse throws if the success body is not a JSON object, for example when
                // it is empty.
                JObject faxResult = JObject.Parse(faxResponseText);
                Console.WriteLine("Fax requested successfully");
                return faxResult;
            }
            else
            {
                Console.WriteLine("Sending fax: 2.2");
                string faxResponseText = await faxResponse.Content.ReadAsStringAsync();
                Console.WriteLine("Error Sending Fax: " + await faxResponse.Content.ReadAsStringAsync());
                // The caller gets the raw response body as the exception message, not the status
                // code.
                throw new System.Exception(faxResponseText);
            }
        }
    }
}
