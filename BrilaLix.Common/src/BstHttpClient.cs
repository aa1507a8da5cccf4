/*
 * Adds the instance name as a "vmname" header, then hands the post to HTTP.Client.Post. The
 * shorter overload fixes the timeout at 60 000 ms, that is 60 seconds.
 */
using System.Collections.Generic;

namespace BrilaLix.Common
{
    /// <summary>
    /// Posts for one instance: HTTP.Client with the instance's name in the "vmname" header.
    /// </summary>
    public static class BstHttpClient
    {
        public static string Post(string url, Dictionary<string, string> data, Dictionary<string, string> headers, bool gzip, string vmName)
        {
            return Post(url, data, headers, gzip, 60 * 1000, vmName);
        }

        public static string Post(string url, Dictionary<string, string> data, Dictionary<string, string> headers, bool gzip, int timeout, string vmName)
        {
            // Works on a copy, so the caller's dictionary never gains the header. A null
            // dictionary becomes an empty one, and a null or empty vmName adds no header.
            headers = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            if (!string.IsNullOrEmpty(vmName))
                headers["vmname"] = vmName;
            return HTTP.Client.Post(url, data, headers, gzip, timeout);
        }
    }
}
