/*
 * Wraps the fax download in a thirty-second limit, so callers need no cancellation token of their
 * own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FaxRetrievedll
{
    public class FaxRetImage
    {
        public static async Task<bool> GetFaxDetailsAsync(string serverIP, string accessToken, string messageId, string filePath)
        {
            // Disposed only after the awaited download finishes.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            return await FaxRetriever.GetFaxDetailsAsync(serverIP, accessToken, messageId, cts.Token, filePath)
                .ConfigureAwait(false);
        }
    }
}
