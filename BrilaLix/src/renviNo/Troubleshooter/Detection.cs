using System.Collections.Generic;

namespace BrilaLix.renviNo.Troubleshooter
{
    /// <summary>
    /// Groups every check for one issue; any list may be absent from the JSON and stay null.
    /// </summary>
    public class Detection
    {
        public System.Collections.Generic.List<BrilaLix.renviNo.Troubleshooter.FileExist> FileExists { get; set; }

        public BrilaLix.renviNo.Troubleshooter.Programming Programming { get; set; }

        /// <summary>
        /// Singular name despite holding a list; renaming it breaks matching with existing JSON
        /// keys.
        /// </summary>
        public System.Collections.Generic.List<BrilaLix.renviNo.Troubleshooter.RegValue> RegValue { get; set; }

        public System.Collections.Generic.List<BrilaLix.renviNo.Troubleshooter.Log> Logs { get; set; }
    }
}
