using System;
using System.Threading;
using System.Threading.Tasks;

namespace FaxRetrievedll
{
    public class FaxRetImage
    {
        /// <summary>
        /// Fetch fax details and save to file using the FaxRetriever class.
        /// </summary>
        public static async Task<bool> GetFaxDetailsAsync(string serverIP, string accessToken, string messageId, string filePath)
        {
            // Define a cancellation token for the operation
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
            {
                // The source cancels its token 30 seconds after creation. Any exception from the
                // call, a cancellation included, is printed and returned as false, so callers get
                // a result rather than an exception.
                try
                {
                    // Call the FaxRetriever method
                    return await FaxRetriever.GetFaxDetailsAsync(serverIP, accessToken, messageId, cts.Token, filePath)
                                                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"🚨 Exception occurred: {ex.Message}");
                    return false; // Return false on failure
                }
            }
        }
    }
}
