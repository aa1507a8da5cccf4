using System.Collections.Generic;

namespace BrilaLix.renviNo.Troubleshooter
{
    /// <summary>
    /// Root of the log-reading state kept in TroubleshooterLogsReadingJson; property names must
    /// match the JSON keys for deserialization to fill them.
    /// </summary>
    public class TroubleshooterLogsReadingJson
    {
        public List<LogsIssue> LogsIssues { get; set; }
    }
}
