// Stand-in for the running client and the cloud, for the Troubleshooter: a process named BrilaLix
// that answers isGMVisible / isAppDisplayed on PartnerServerPort (BRILALIX_GM_VISIBLE,
// BRILALIX_APP_DISPLAYED: true or false) and prints every stats post sent to the cloud host.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using BrilaLix.Common;

namespace BrilaLix.Stubs
{
    static class Client
    {
        static void Main(string[] args)
        {
            Console.WriteLine("client args: " + string.Join(" ", args));
            Serve("http://127.0.0.1:" + RegistryManager.Instance.PartnerServerPort + "/", AnswerPartner);
            Serve(RegistryManager.Instance.Host.TrimEnd('/') + "/", RecordStats);
            Thread.Sleep(Timeout.Infinite);
        }

        static void Serve(string prefix, Func<HttpListenerRequest, string> answer)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix);
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(answer(context.Request));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }).Start();
        }

        static string AnswerPartner(HttpListenerRequest request)
        {
            string route = request.Url.AbsolutePath.Trim('/');
            string variable = route == Strings.IsGMVisible ? "BRILALIX_GM_VISIBLE" : route == Strings.IsAppDisplayed ? "BRILALIX_APP_DISPLAYED" : null;
            if (variable == null)
                return "{\"success\": false, \"reason\": \"unknown route\"}";
            string value = Environment.GetEnvironmentVariable(variable) ?? (route == Strings.IsGMVisible ? "true" : "false");
            return "{\"success\": " + value + "}";
        }

        static string RecordStats(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream))
                Console.WriteLine("cloud " + request.Url.AbsolutePath + " " + WebUtility.UrlDecode(reader.ReadToEnd()));
            return "{\"success\": true}";
        }
    }
}
