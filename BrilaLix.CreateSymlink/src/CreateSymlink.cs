/*
 * Removes the registry symlink when given exactly the one argument -d and creates it otherwise,
 * ending the process with exit code 1 on any exception.
 */
using System;
using System.Windows.Forms;
using BrilaLix.Common;

namespace BrilaLix.CreateSymlink
{
    public class CreateSymlink
    {
        public static void Main(string[] args)
        {
            // Handlers are registered before the try, so failures outside it also exit with code
            // 1.
            InitExceptionHandlers();

            try
            {
                // Any other argument list, including -d with extra arguments, falls through to
                // creation.
                if (args.Length == 1 && args[0] == "-d")
                {
                    RegistrySymlinkUtils.RemoveRegistrySymlink();
                }
                else
                {
                    RegistrySymlinkUtils.SymlinkCreator();
                }
            }
            catch (Exception)
            {
                // A link that could not be made or removed ends the process with exit code 1, as
                // any other failure does.
                Environment.Exit(1);
            }
        }
        private static void InitExceptionHandlers()
        {
            Application.ThreadException += (obj, evt) => { Environment.Exit(1); };
            // CatchException sends Windows Forms thread exceptions to the ThreadException handler
            // above.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += (obj, evt) => { Environment.Exit(1); };
        }
    }
}
