using System.Net;
using System.Net.Sockets;
using FaxRetrieveDLL;
using FaxStatDLL;
using GetOAuthDLL;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one FaxServer for all tests in this class and dispose it
    /// after them.
    /// </summary>
    public class WorkflowTests : IClassFixture<FaxServer>
    {
        private readonly FaxServer _server;

        public WorkflowTests(FaxServer server) => _server = server;

        [Fact]
        public void SendsTheDocumentAndSavesTheFax()
        {
            var document = Path.GetTempFileName();
            File.WriteAllText(document, $"Fax body {Guid.NewGuid()}");
            var run = AllIn1.Run(_server.Url, "1", "+15551234567", document);
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Message ID: ", run.Output);
            Assert.Contains("Message Status: Completed", run.Output);
            Assert.Equal(File.ReadAllBytes(document), File.ReadAllBytes(Assert.Single(Directory.GetFiles(run.WorkDir))));
        }

        [Fact]
        public void CoverPageOnlySavesTheCoverText()
        {
            var run = AllIn1.Run(_server.Url, "1", "+15551234567", "");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Message Status: Completed", run.Output);
            Assert.StartsWith("Sent via API", File.ReadAllText(Assert.Single(Directory.GetFiles(run.WorkDir))));
        }

        [Theory]
        [InlineData("1", "/no/such/document.pdf", "Document upload failed.")]
        [InlineData("2", "", "Failed to retrieve OAuth token.")]
        public void AStepThatFailsStopsTheJob(string server, string document, string message)
        {
            var run = AllIn1.Run(_server.Url, server, "+15551234567", document);
            Assert.Contains(message, run.Output);
            Assert.Equal(1, run.ExitCode);
        }

        [Fact]
        public async Task OAuthGetTokenReusesItsCachedToken()
        {
            var oauth = new OAuthGetToken(_server.Url);
            var token = await oauth.GetTokenAsync("YOUR_CLIENT_ID_1", "YOUR_CLIENT_SECRET_1");
            Assert.NotNull(token);
            Assert.Equal(token, await oauth.GetTokenAsync("YOUR_CLIENT_ID_1", "YOUR_CLIENT_SECRET_1"));
        }

        [Fact]
        public async Task AnUnknownMessageIdIsRefused()
        {
            var token = await new OAuthGetToken(_server.Url).GetTokenAsync("YOUR_CLIENT_ID_1", "YOUR_CLIENT_SECRET_1");
            Assert.NotNull(token);
            Assert.Null(await FaxDetails.GetFaxDetailsAsync(_server.Url, token, "unknown"));
            Assert.False(await FaxRetImage.GetFaxDetailsAsync(_server.Url, token, "unknown", Path.GetTempFileName()));
        }

        [Fact]
        public async Task DetailsWithNoTransactionYetAreStillReturned()
        {
            // Binding port 0 yields a free port, which is then released for the HttpListener to
            // take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The call starts before GetContextAsync so that the listener has a request to answer,
            // and it is answered with an empty transactions array.
            var details = FaxDetails.GetFaxDetailsAsync(url, "token", "queued");
            var context = await listener.GetContextAsync();
            await context.Response.OutputStream.WriteAsync("{\"data\":{\"transactions\":[]}}"u8.ToArray());
            context.Response.Close();
            Assert.NotNull(await details);
        }
    }
}
