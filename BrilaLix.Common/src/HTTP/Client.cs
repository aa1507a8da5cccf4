/*
 * Both calls build an HttpWebRequest through Create and read the whole response as text through
 * Send. A status the server marks as an error comes out as the WebException from GetResponse. Only
 * Post sets a timeout; Get keeps HttpWebRequest's own.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace BrilaLix.Common.HTTP
{
    /// <summary>
    /// Plain HTTP calls; parameters go in the query (Get) or as a form body (Post).
    /// </summary>
    public static class Client
    {
        private const int DefaultTimeout = 60 * 1000;

        public static string Get(string url, Dictionary<string, string> data, bool gzip)
        {
            string query = Encode(data);
            if (query.Length > 0)
                url += (url.Contains("?") ? "&" : "?") + query;
            return Send(Create(url, gzip));
        }

        public static string Post(string url, Dictionary<string, string> data, Dictionary<string, string> headers, bool gzip, int timeout = DefaultTimeout)
        {
            HttpWebRequest request = Create(url, gzip);
            request.Method = "POST";
            request.Timeout = timeout;
            request.ContentType = "application/x-www-form-urlencoded";
            if (headers != null)
                foreach (KeyValuePair<string, string> header in headers)
                    request.Headers[header.Key] = header.Value;
            // The body is written only after the method, timeout and headers are set, because
            // HttpWebRequest refuses header changes once the request stream is open.
            byte[] body = Encoding.UTF8.GetBytes(Encode(data));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            return Send(request);
        }

        private static HttpWebRequest Create(string url, bool gzip)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // With gzip, the request also asks for gzip, and the response is unpacked before Send
            // reads it.
            request.AutomaticDecompression = gzip ? DecompressionMethods.GZip : DecompressionMethods.None;
            return request;
        }

        private static string Encode(Dictionary<string, string> data)
        {
            if (data == null)
                return string.Empty;
            // Keys and values are both encoded, so an "&" or "=" inside them cannot split a pair.
            // A null dictionary gives an empty string.
            return string.Join("&", data.Select(pair => WebUtility.UrlEncode(pair.Key) + "=" + WebUtility.UrlEncode(pair.Value)));
        }

        private static string Send(HttpWebRequest request)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
