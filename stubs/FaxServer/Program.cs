// Stand-in for the fax product's own server, which cannot be had here: a small in-memory replacement
// for the endpoints that AllIn1's classes call, in the forms they call them. Settings: Clients:<client_id>
// = <client_secret> (the pairs that may get a token) and TransmissionSeconds (how long a fax is "Sending").
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var clients = app.Configuration.GetSection("Clients");
var transmission = TimeSpan.FromSeconds(app.Configuration.GetValue("TransmissionSeconds", 5.0));
var tokens = new ConcurrentDictionary<string, string>();
var uploads = new ConcurrentDictionary<string, byte[]>();
var messages = new ConcurrentDictionary<string, (DateTime Sent, byte[] Fax)>();
var messageCount = 0;

app.Use(async (context, next) =>
{
    var authorization = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path == "/oauth/token" || authorization.StartsWith("Bearer ") && tokens.ContainsKey(authorization[7..]))
        await next();
    else
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
});

app.MapPost("/oauth/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "client_credentials")
        return Results.BadRequest();
    var secret = clients[form["client_id"].ToString()];
    if (string.IsNullOrEmpty(secret) || secret != form["client_secret"])
        return Results.Unauthorized();
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
    tokens[token] = form["client_id"].ToString();
    return Results.Ok(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});

app.MapPost("/api/upload", async (HttpRequest request) =>
{
    var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["file"] : null;
    if (file == null)
        return Results.BadRequest();
    using var bytes = new MemoryStream();
    await file.CopyToAsync(bytes);
    var id = Guid.NewGuid().ToString("N");
    uploads[id] = bytes.ToArray();
    return Results.Ok(new { status = "Uploaded", data = new[] { new { id, fileName = file.FileName } } });
});

app.MapPost("/api/message/send/", (JsonObject body) =>
{
    var options = body["options"];
    if (options?["recipients"]?.AsArray().Any(r => !string.IsNullOrEmpty((string?)r?["faxNumber"])) != true)
        return Results.BadRequest();
    // The workflow names an uploaded document by its id; a cover page only is faxed as the cover message.
    var document = options["documents"]?.AsArray().Select(d => uploads.GetValueOrDefault((string?)d?["name"] ?? "")).FirstOrDefault(d => d != null);
    var id = Guid.NewGuid().ToString();
    messages[id] = (DateTime.UtcNow, document ?? Encoding.UTF8.GetBytes((string?)options["message"] ?? ""));
    return Results.Ok(new { status = "Queued", data = new { messageID = id, messageNo = Interlocked.Increment(ref messageCount) } });
});

app.MapPost("/api/message/details", (JsonObject body) =>
{
    if (!messages.TryGetValue((string?)body["messageId"] ?? "", out var message))
        return Results.NotFound();
    var status = DateTime.UtcNow - message.Sent < transmission ? "Sending" : "Completed";
    var attempt = new { faxAgentID = 1, attemptNo = 1, transmitStatusDef = status };
    return Results.Ok(new { data = new { transactions = new[] { new { transactionStatusDef = status, attempts = new[] { attempt } } } } });
});

app.MapPost("/api/message/download", (JsonObject body) =>
    messages.TryGetValue((string?)body["id"] ?? "", out var message)
        ? Results.Bytes(message.Fax, "application/octet-stream")
        : Results.NotFound());

app.Run();
