/*
 * Configures log4net, gives the download a 30-second cancellation deadline and hands off to
 * FaxRetriever.GetFaxDetailsAsync. Any exception that escapes the call becomes a false result.
 */
using System;
using System.Threading.Tasks;
using log4net;
using log4net.Config;
using System.Reflection;
using System.IO;

namespace FaxRetrieveDLL
{
    public class FaxRetImage
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FaxRetImage));

        public static async Task<bool> GetFaxDetailsAsync(string serverIP, string accessToken, string messageId, string filePath)
        {
            // Initialize log4net (typically done once at application startup, but safe here for DLL usage)
            var logRepository = LogManager.GetRepository(Assembly.GetEntryAssembly());
            // The relative path resolves against the process's current directory, and the
            // configuration is applied again on every call.
            XmlConfigurator.Configure(logRepository, new FileInfo("log4net.config"));

            Logger.Info("Start of FaxRetrieveDLL");

            // The await sits inside the using scope, so the source is disposed only after the
            // download has finished.
            using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(30));

            try
            {
                return await FaxRetriever.GetFaxDetailsAsync(serverIP, accessToken, messageId, cts.Token, filePath).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred: {ex.Message}", ex);
                Console.WriteLine("🚨 Exception occurred: " + ex.Message);
                return false;
            }
        }
    }
}
