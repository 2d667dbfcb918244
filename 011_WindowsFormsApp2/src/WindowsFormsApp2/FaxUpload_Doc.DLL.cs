/*
 * Sends a local file and an access token as a multipart form over HTTPS to the server's fax
 * upload_doc endpoint, then returns the reply body parsed as JSON. The client, form parts and file
 * stream are all created and disposed inside the one static call.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace FaxUploadDocDLL
{
    public class FaxUploader
    {
        public static async Task<JObject> UploadFaxAsync(string serverIp, string accessToken, string filePath)
        {
            string result;

            using (var httpClient = new HttpClient())
            using (var form = new MultipartFormDataContent())
            using (var fileContent = new StreamContent(File.OpenRead(filePath)))
            using (var stringContent = new StringContent(accessToken, Encoding.UTF8))
            {
                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "file",
                    FileName = Path.GetFileName(filePath)
                };
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                stringContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "accessToken"
                };

                // The token part is added first, so it comes before the file part in the request
                // body.
                form.Add(stringContent);
                form.Add(fileContent);

                string url = $"https://{serverIp}/fax/upload_doc";

                HttpResponseMessage response = await httpClient.PostAsync(url, form);

                await Task.Delay(1000);

                // The body is read whatever the status code, and JObject.Parse below throws if it
                // is not a JSON object.
                result = await response.Content.ReadAsStringAsync();
            }

            // JSONをパース
            return JObject.Parse(result);
        }
    }
}
