namespace BrilaLix.renviNo.Troubleshooter
{
    /// <summary>
    /// How far the log file has been read for one issue tag, so the next search starts after it.
    /// </summary>
    public class LogsIssue
    {
        public string Value { get; set; }

        public int LastReadLine { get; set; }
    }
}
