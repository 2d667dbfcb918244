/*
 * Uploads a local file as a fax job over HTTPS, posting it with a JSON documentSource field as one
 * multipart form and the token in the Authorization header. It returns the parsed JSON reply, or
 * throws when the file is missing or the status fails.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace FaxUploadDocDLL;

public class FaxUploader
{
    public static async Task<JObject> UploadFaxAsync(string serverIp, string accessToken, string filePath)
    {
        // Checked before any client is built, so a missing file fails without a network call.
        if (!File.Exists(filePath))
            throw new FileNotFoundException($"File not found: {filePath}");

        var options = new RestClientOptions($"https://{serverIp}");
        using var client = new RestClient(options);

        var request = new RestRequest("/fax/v1/jobs", Method.Post);
        request.AddHeader("Authorization", $"OpenText-Authorization-Token {accessToken}");
        request.AlwaysMultipartFormData = true;
        request.AddFile("documentName", filePath);

        var ds = new { documentType = "Application/pdf", _fileId = "fileId", docContent = new { destination = "SpooledFax" } };
        var dsJson = JsonConvert.SerializeObject(ds);
        // Sent as a form field of serialized JSON beside the file part.
        request.AddParameter("documentSource", dsJson);

        var response = await client.ExecuteAsync(request);
        var body = response.Content ?? string.Empty;
        if (!response.IsSuccessful)
            throw new Exception($"Upload failed: {response.StatusCode}\n{body}");
        return JObject.Parse(body);
    }
}
