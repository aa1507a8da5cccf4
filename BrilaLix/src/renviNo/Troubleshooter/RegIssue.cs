namespace BrilaLix.renviNo.Troubleshooter
{
    /// <summary>
    /// When an issue tag was last troubleshot and how often since.
    /// </summary>
    public class RegIssue
    {
        public string Value { get; set; }

        public string LastExecTime { get; set; }

        public int NumAttempts { get; set; }
    }
}
