/*
 * Posts a tag and five arguments as form data to the host's miscellaneous-stats route,
 * synchronously on the calling thread. Any exception from the post is logged with the tag and
 * swallowed, so callers see no failure.
 */
using System.Collections.Generic;

namespace BrilaLix.Common
{
    /// <summary>
    /// Posts the product's statistics to the cloud host that RegistryManager names.
    /// </summary>
    public static class Stats
    {
        public static void SendMiscellaneousStatsSync(string tag, string arg1, string arg2, string arg3, string arg4, string arg5)
        {
            Dictionary<string, string> data = new Dictionary<string, string>
            {
                { "tag", tag }, { "arg1", arg1 }, { "arg2", arg2 }, { "arg3", arg3 }, { "arg4", arg4 }, { "arg5", arg5 },
            };
            try
            {
                HTTP.Client.Post(RegistryManager.Instance.Host + "/stats/miscellaneousstats", data, null, false);
            }
            catch (System.Exception e)
            {
                Logger.Error("Could not send stats {0}: {1}", tag, e.Message);
            }
        }
    }
}
