using System.Collections.Generic;

namespace BrilaLix.renviNo.Troubleshooter
{
    /// <summary>
    /// State kept in TroubleshooterFrequencyJson: within Time minutes an issue is troubleshot at
    /// most Frequency times.
    /// </summary>
    public class TroubleshooterExecutedJson
    {
        public int Time { get; set; }

        public int Frequency { get; set; }

        public List<RegIssue> RegIssues { get; set; }
    }
}
