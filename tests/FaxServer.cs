using System.Diagnostics;

namespace BackEnd.Tests
{
    // Starts the stand-in fax server (stubs/FaxServer) on a free loopback port for the tests that need one.
    public sealed class FaxServer : IDisposable
    {
        private const string Listening = "Now listening on: ";
        private readonly Process _process;

        public string Url { get; }

        public FaxServer()
        {
            // Port 0 lets the system pick a free port, and one second of transmission lets a sent
            // fax reach Completed soon.
            var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "FaxServer.dll"),
                "--urls", "http://127.0.0.1:0", "--Clients:YOUR_CLIENT_ID_1=YOUR_CLIENT_SECRET_1", "--TransmissionSeconds=1"])
            {
                RedirectStandardOutput = true
            };
            _process = Process.Start(start)!;
            string? line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains(Listening)) { }
            Url = line!.Split(Listening)[1].Trim();
            // Draining the rest of the output without awaiting it keeps a full pipe from blocking
            // the server.
            _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public void Dispose()
        {
            _process.Kill();
            _process.Dispose();
        }
    }
}
