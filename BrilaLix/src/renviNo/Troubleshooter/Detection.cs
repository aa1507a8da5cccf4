/*
 * Bundles one detection's criteria: lists of FileExist, RegValue and Log entries plus a single
 * Programming entry.
 */
using System.Collections.Generic;

namespace BrilaLix.renviNo.Troubleshooter
{
    public class Detection
    {
        public List<FileExist> FileExists { get; set; }

        public Programming Programming { get; set; }

        public List<RegValue> RegValue { get; set; }

        public List<Log> Logs { get; set; }
    }
}
