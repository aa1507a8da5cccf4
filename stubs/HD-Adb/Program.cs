// Stand-in for HD-Adb.exe, the product's adb: "shell logcat -d" prints logcat.txt beside it;
// start-server, connect and "shell logcat -c" succeed; any other command fails with exit code 1.
using System;
using System.IO;

namespace BrilaLix.Stubs
{
    static class Adb
    {
        static int Main(string[] args)
        {
            string command = string.Join(" ", args);
            string logcat = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logcat.txt");
            if (command.Contains("shell logcat -d"))
                Console.Write(File.Exists(logcat) ? File.ReadAllText(logcat) : string.Empty);
            else if (!(command == "start-server" || command.StartsWith("connect ") || command.EndsWith("shell logcat -c")))
            {
                Console.Error.WriteLine("unknown command: " + command);
                return 1;
            }
            return 0;
        }
    }
}
