// Stand-in for the product's installer (and, copied as BrilaLixUpdater.exe, its updater): records
// what an installer records in the product's registry key, prints the arguments it got and exits
// with the code in BRILALIX_INSTALLER_EXIT_CODE.
using System;
using System.IO;
using BrilaLix.Common;

namespace BrilaLix.Stubs
{
    class InstallerOptions : GetOpt
    {
        public string pf = string.Empty;
        public string pd = string.Empty;
    }

    static class Installer
    {
        static int Main(string[] args)
        {
            Console.WriteLine("installer args: " + string.Join(" ", args));
            InstallerOptions options = new InstallerOptions();
            options.Parse(args);
            string installDir = options.pf.Length > 0 ? options.pf : AppDomain.CurrentDomain.BaseDirectory;
            RegistryManager registry = RegistryManager.Instance;
            registry.InstallDir = installDir;
            registry.ClientInstallDir = installDir;
            registry.DataDir = options.pd.Length > 0 ? options.pd : Path.Combine(installDir, "Engine");
            registry.Version = "4.1.0.1001";
            registry.ClientVersion = "4.1.0.1001";
            registry.UserSelectedLocale = "en-US";
            registry.VmList = new string[] { "Android" };
            registry.AgentServerPort = Port("BRILALIX_AGENT_PORT", 2861);
            registry.PartnerServerPort = Port("BRILALIX_PARTNER_PORT", 2871);
            registry.FrontendServerPort = Port("BRILALIX_FRONTEND_PORT", 2881);
            registry.Host = "http://127.0.0.1:" + Port("BRILALIX_CLOUD_PORT", 2891);
            return int.Parse(Environment.GetEnvironmentVariable("BRILALIX_INSTALLER_EXIT_CODE") ?? "0");
        }

        static int Port(string variable, int defaultPort)
        {
            return int.Parse(Environment.GetEnvironmentVariable(variable) ?? defaultPort.ToString());
        }
    }
}
