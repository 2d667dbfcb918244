/*
 * Sends one local file as a fax through an HTTPS endpoint on the given server, authenticated with
 * a bearer token, and returns the server's JSON reply as a JObject. The content type comes from
 * the file extension, the whole file is read into memory, and a failed status throws before the
 * body is parsed.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FaxSendDLL
{
    public class FaxSendNow
    {
        public static async Task<JObject> SendFaxAsync(string serverIp, string accessToken, string recipientFaxNumber, string cpName, string cpPath)
        {
            // Determine media type based on file extension
            string mediaType;
            // Lower-casing makes the match case-insensitive, so "SCAN.JPG" maps to image/jpeg; any
            // other extension, or none, falls through to application/octet-stream.
            var fileExtension = Path.GetExtension(cpPath).ToLower();
            switch (fileExtension)
            {
                case ".jpg":
                case ".jpeg":
                    mediaType = "image/jpeg";
                    break;
                case ".png":
                    mediaType = "image/png";
                    break;
                default:
                    mediaType = "application/octet-stream";
                    break;
            }

            // A null recipient becomes an empty Recipient value, but cpName gets no null fallback.
            var url =
                $"https://{serverIp}:443/api/2/data/tb/sendForRecipient.json?Recipient={Uri.EscapeDataString(recipientFaxNumber ?? string.Empty)}&Filename={Uri.EscapeDataString(cpName)}";

            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", accessToken);

            // Read file content as a byte array
            byte[] fileContent = await File.ReadAllBytesAsync(cpPath);
            var content = new ByteArrayContent(fileContent);
            content.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            
            var response = await client.PostAsync(url, content);

            // Throws on any non-2xx status, so callers never receive an error body as a result.
            response.EnsureSuccessStatusCode();        

            var resString = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<JObject>(resString);
        }
    }
}
