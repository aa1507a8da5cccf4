/*
 * Three string settings, Method, ReturnType and ReturnValue, kept as text with no parsing here.
 */
namespace BrilaLix.renviNo.Troubleshooter
{
    public class Programming
    {
        public string Method { get; set; }

        public string ReturnType { get; set; }

        public string ReturnValue { get; set; }
    }
}
