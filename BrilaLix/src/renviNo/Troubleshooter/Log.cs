/*
 * Data holder pairing a Value with a LogFile, RelativePath and integer Count; nothing here checks
 * them.
 */
namespace BrilaLix.renviNo.Troubleshooter
{
    public class Log
    {
        public string Value { get; set; }

        public string LogFile { get; set; }

        public string RelativePath { get; set; }

        public int Count { get; set; }
    }
}
