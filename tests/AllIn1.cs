using System.Diagnostics;

namespace BackEnd.Tests
{
    // Runs AllIn1 as a user does: the built program as a child process, answers on standard input,
    // in a new temporary working directory, with both server entries pointed at serverUrl.
    public static class AllIn1
    {
        public static (int ExitCode, string Output, string WorkDir) Run(string serverUrl, params string[] lines)
        {
            var workDir = Directory.CreateTempSubdirectory().FullName;
            var start = new ProcessStartInfo("dotnet", typeof(global::AllIn1.FaxWorkflow).Assembly.Location)
            {
                WorkingDirectory = workDir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // Both entries point at one URL, so either menu choice reaches the same server.
            start.Environment["FAX_SERVER_1"] = start.Environment["FAX_SERVER_2"] = serverUrl;
            using var process = Process.Start(start)!;
            foreach (var line in lines)
                process.StandardInput.WriteLine(line);
            // Closing input means a prompt past the scripted lines gets end of input instead of
            // blocking.
            process.StandardInput.Close();
            // Reading all output before WaitForExit keeps a child that fills the pipe buffer from
            // blocking while this process waits for it to exit.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, workDir);
        }
    }
}
