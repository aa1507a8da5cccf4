using System.Collections.Generic;

namespace BrilaLix.renviNo.Troubleshooter
{
    /// <summary>
    /// Root of the rule file; property names must match the JSON keys for deserialization to fill
    /// them.
    /// </summary>
    public class TroubleshooterLogsReadingJson
    {
        public System.Collections.Generic.List<BrilaLix.renviNo.Troubleshooter.LogsIssue> LogsIssues { get; set; }
    }
}
