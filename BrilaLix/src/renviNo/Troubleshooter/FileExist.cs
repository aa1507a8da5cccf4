/*
 * Describes one file check: a Dir plus RelativePath, and whether that file ShouldExist.
 */
namespace BrilaLix.renviNo.Troubleshooter
{
    public class FileExist
    {
        public bool ShouldExist { get; set; }

        public string Dir { get; set; }

        public string RelativePath { get; set; }
    }
}
