/*
 * Queues each send on the thread pool and returns at once, so the caller neither waits nor gets a
 * result.
 */
using System.Collections.Generic;
using System.Threading;

namespace BrilaLix.Common
{
    /// <summary>
    /// The client's stats, sent off the UI thread.
    /// </summary>
    public static class ClientStats
    {
        public static void SendMiscellaneousStatsAsync(string tag, string arg1, string arg2, string arg3, string arg4)
        {
            ThreadPool.QueueUserWorkItem(delegate { Stats.SendMiscellaneousStatsSync(tag, arg1, arg2, arg3, arg4, null); });
        }

        public static void SendStatsAsync(string url, Dictionary<string, string> data, Dictionary<string, string> headers, string vmName)
        {
            // The data and headers are read later, on the pool thread, so a caller must not change
            // those dictionaries after the call.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    BstHttpClient.Post(url, data, headers, false, vmName);
                }
                catch (System.Exception e)
                {
                    // A failed post, a timeout included, is only logged with its message, and
                    // nothing is retried.
                    Logger.Error("Could not send stats to {0}: {1}", url, e.Message);
                }
            });
        }
    }
}
