/*
 * Runs a bundled setup program elevated, then either exits with that program's exit code or
 * launches the installed application. Main looks for BrilaLixInstaller.exe beside the wrapper
 * first and falls back to BrilaLixUpdater.exe. Only the installer gets arguments, which are
 * rebuilt from the wrapper's own command line plus an md5 and app name taken from the parent
 * process's file name. The exit code goes to HandleExit. A declined elevation prompt shows a
 * message unless a silent flag was given. sArgs is set first in Main because CheckForSilentLaunch
 * and GetInstallerArguments both read it.
 */
namespace BrilaLix.InstallerWrapper
{
	using BrilaLix.Common;
	using System;
	using System.Collections.Generic;
    using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using System.Windows.Forms;
	using Microsoft.Win32;

	class InstallerWrapper
	{
		static string[] sArgs = null;

        static string sInstallFileName = "BrilaLixInstaller.exe";
        static string sPartialUpdaterFileName = "BrilaLixUpdater.exe";

        static string sProductName = "BrilaLix";
        internal static string sRegistrySuffix = "";

		static void Main(string[] args)
		{
			try
			{
				sArgs = args;
                // Stays -1 when neither executable exists, so the process then exits with -1.
                int exitCode = -1;
                
                string installerFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sInstallFileName);
                
                if (File.Exists(installerFilePath))
                {
                    exitCode = RunInstallerAndWaitForExit(sInstallFileName, GetInstallerArguments());
                }
                else
                {
                    string updaterFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sPartialUpdaterFileName);
                    if (File.Exists(updaterFilePath))
                    {
                        exitCode = RunInstallerAndWaitForExit(sPartialUpdaterFileName, string.Empty);
                    }
                }
                HandleExit(exitCode);
			}
            catch (Win32Exception ex)
            {
                // 1223 is what Process.Start raises when the user declines the runas elevation
                // prompt; any other Win32 error falls through to the generic message.
                if (ex.NativeErrorCode == (int)NativeErrorCodes.OPERATION_CANCELLED_BY_USER)
                {
                    if (!CheckForSilentLaunch())
                    {
                        string msg = string.Format("Error while launching {0} Installer.", sProductName);
                        msg = string.Format("{0} Please restart the installer and give the requested permissions to continue installing {1}", msg, sProductName);
                        MessageBox.Show(msg);
                    }
                }
                else
                {
                    MessageBox.Show("Error in Installer\n" + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in Installer\n" + ex.ToString());
            }
		}

        /// <summary>
        /// Case-insensitive exact match of any argument against four flags, so "/S" counts but
        /// "-silent" does not. sArgs must already be set, which Main does first.
        /// </summary>
        private static bool CheckForSilentLaunch()
        {
            List<string> silentArgs = new List<string>() { "-s", "-h", "/s", "/h" };
            bool isSilentLaunched = false;
            foreach (string arg in sArgs)
            {
                if (silentArgs.Any(str => str.Equals(arg, StringComparison.InvariantCultureIgnoreCase)))
                {
                    isSilentLaunched = true;
                    break;
                }
            }
            return isSilentLaunched;
        }
		
		private static void HandleExit(int exitCode)
		{
			// Exit code 2 from setup starts the installed app instead of exiting with that code;
			// RunBrilaLix exits with 0 itself.
			if (exitCode == (int)PartialUpdaterCodes.LAUNCH_BRILALIX_ON_SUCCESS)
			{
				RunBrilaLix();
				return;
			}
			Environment.Exit(exitCode);
		}

		private static void RunBrilaLix()
		{
			// The two literals differ, so the comparison is never zero and the suffix is always
			// "_china_gmgr64".
			string registrySuffix = ((string.Compare("china_gmgr64", "bgp", true) == 0) ? string.Empty : "_china_gmgr64");

			string wowBrilaLixPath = Path.Combine("Software", string.Format("BrilaLix{0}", registrySuffix));
			// Opens HKLM\Software\BrilaLix_china_gmgr64. A missing key skips the launch with no
			// message, and the process still exits with 0.
			var key = Registry.LocalMachine.OpenSubKey(wowBrilaLixPath);
			
			if(key != null)
			{
                string brilaLixPath = (string)key.GetValue("InstallDir", null);
                if (!string.IsNullOrEmpty(brilaLixPath))
                {
                    string brilaLixExePath = Path.Combine(brilaLixPath, "BrilaLix.exe");
                    // A missing executable is skipped silently, while an empty InstallDir shows a
                    // message.
                    if (File.Exists(brilaLixExePath))
                    {
                        String args = "-force";

                        try
                        {
                            // An elevated wrapper goes through
                            // ProcessUtils.ExecuteProcessUnElevated rather than Process.Start, so
                            // the choice depends on the current token's Administrator role.
                            if (IsAdministrator())
                            {
                                ProcessUtils.ExecuteProcessUnElevated(brilaLixExePath, args, brilaLixPath);
                            }
                            else
                            {
                                System.Diagnostics.Process.Start(brilaLixExePath, args);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(string.Format("Couldn't launch {0} from {1}\n{2}",
                                                            sProductName, brilaLixExePath, ex.Message));
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Could not find installation path");
                }
			}
			Environment.Exit(0);
		}

		/// <summary>
		/// Blocks until the child exits and returns its exit code.
		/// </summary>
		private static int RunInstallerAndWaitForExit(string fileName, String args)
		{
			Process process = new Process();
            ProcessStartInfo info = new ProcessStartInfo();
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The bare file name resolves against WorkingDirectory because UseShellExecute is
            // true. The runas verb, which requests elevation, also needs shell execution.
            info.FileName = fileName;
			info.UseShellExecute = true;
			info.Arguments = args;
            info.Verb = "runas";
            process.StartInfo = info;
			process.Start();
			process.WaitForExit();
            
            return process.ExitCode;
		}

		private static string GetInstallerArguments()
		{
			string args = string.Empty;
            InstallerOpt option = new InstallerOpt();
			option.Parse(sArgs);
			// GetArg can advance i past a value it consumes, so each option and its value are
			// visited once. Options GetArg rejects are dropped, and each kept one is followed by a
			// space.
			for (int i = 0; i < sArgs.Length; i++)
			{
				string str = option.GetArg(sArgs, ref i);
				if (!string.IsNullOrEmpty(str))
				{
					args = args + str + " ";
				}
			}
            string md5;
            string appName64;
			GetInstallerHash(out md5, out appName64);
			var parentFilePath = ProcessDetails.CurrentProcessParentFullPath;
            // Without an md5 from the parent's name, only the forwarded options are passed.
            // Otherwise -md5, -parentpath and -app64 are appended, with -app64 possibly empty.
            if (string.IsNullOrEmpty(md5))
			{
				return args;
			}
			return string.Format("{0} -md5={1} -parentpath=\"{2}\" -app64={3}", args, md5, parentFilePath, appName64);
		}


		/// <summary>
		/// Reads the parent file name to get the md5 and app name
		/// </summary>
		private static void GetInstallerHash(out string md5, out string appName64)
		{
		
			try
			{
				string parentFileName = ProcessDetails.CurrentProcessParentFileName;
                appName64 = md5 = string.Empty;
				// For a parent named "setup_native_abc_x64.exe", the substring is
				// "native_abc_x64.exe" and name becomes "abc_x64". That gives md5 "abc" and
				// appName64 "x64", and any further parts are ignored. Without "native_",
				// LastIndexOf returns -1 and Substring throws, so the catch leaves both empty.
				int index = parentFileName.LastIndexOf("native_");
				string name = parentFileName.Substring(index);
				name = name.Replace(".exe", "").Replace("native_", "");
				string[] md5Index = name.Split('_');
				if (md5Index.Length > 1)
				{
					appName64 = md5Index[1];
					md5 = md5Index[0];
				}
				else
				{
					md5 = name;
				}

			}
			catch (Exception)
			{
                appName64 = md5 = string.Empty;
			}
		}

		/// <summary>
		/// Any exception while querying the identity is swallowed and reported as false.
		/// </summary>
		public static bool IsAdministrator()
		{
			bool bIsAdministrator = false;
			try
			{
				WindowsIdentity currUser = WindowsIdentity.GetCurrent();
				
				if (currUser == null)
					return false;

				WindowsPrincipal principal = new WindowsPrincipal(currUser);
				bIsAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (Exception)
			{
			}

			return bIsAdministrator;
		}
	}

    /// <summary>
    /// The public fields' types decide how GetArg forwards an option that GetMemberField resolves:
    /// boolean options keep their original text, string options are rewritten.
    /// </summary>
    public class InstallerOpt : GetOpt
    {
        public string pf = string.Empty;
        public string pd = string.Empty;
        public string md5 = string.Empty;
        public string c = string.Empty;
        public string parentpath = string.Empty;
        public string app64 = string.Empty;
        public bool s;
        public bool receiveEmailNotification;
        public bool skipSysPrep;
        public string upgradesourcepath = string.Empty;
        public string machineID = string.Empty;
        public string versionMachineID = string.Empty;
        public string pddir = string.Empty;
        public string GetArg(string[] args, ref int index)
        {
            try
            {
                int pos = OptionPos(args[index]);
                object value = null;
                // key is the argument after the prefix length OptionPos reports.
                // SplitOptionAndValue may separate an inline value into value.
                string key = args[index].Substring(pos, args[index].Length - pos);
                SplitOptionAndValue(ref key, ref value);
                FieldInfo field = GetMemberField(key);
                if (field != null)
                {
                    if (field.FieldType == typeof(bool))
                    {
                        // Boolean flags are forwarded unchanged, e.g. "-s".
                        return args[index];
                    }
                    else if (field.FieldType == typeof(string))
                    {
                        // With no inline value, the next argument is taken and index is advanced
                        // for the caller. For ["-pd", "C:\dir"] this returns -pd="C:\dir". At the
                        // end of the array the lookup throws and null is returned.
                        string val = (value != null) ? (string)value : args[++index];
                        if (val == null || val.Length == 0)
                            return null;
                        // Trailing quotes are trimmed so the value is not double-quoted when
                        // wrapped again.
                        return string.Format("-{0}=\"{1}\"", key, val.TrimEnd('"'));
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }

     /// <summary>
     /// The Windows error code for an operation the user cancelled, matched in Main against
     /// Win32Exception.NativeErrorCode.
     /// </summary>
     internal enum NativeErrorCodes : int
     {
         OPERATION_CANCELLED_BY_USER = 1223
     }
}
