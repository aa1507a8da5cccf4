using BrilaLix.renviNo.ClientCommon;
using System;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Globalization;

namespace BrilaLix.renviNo.BrilaLixUI
{
    /// <summary>
    /// Wrapper for Brilalix update.
    /// </summary>
    internal class BrilaLixUpdateSetup
    {
        /// <summary>
        /// Gets or sets parent window.
        /// </summary>
        private static MainWindow ParentWindow;
        /// <summary>
        /// The background worker that checks for and downloads the update.
        /// </summary>
        private static BackgroundWorker mBrilaLixUpdateBackgroundWorker;
        /// <summary>
        /// The m update download progress.
        /// </summary>
        private static UpdateDownloadProgress mUpdateDownloadProgress;

        /// <summary>
        /// Setups the brilalix updater.
        /// </summary>
        /// <param name="window">main window</param>
        public static void SetupBrilaLixUpdater(MainWindow window)
        {
            if (mBrilaLixUpdateBackgroundWorker == null)
            {
                ParentWindow = window;
                mBrilaLixUpdateBackgroundWorker = new BackgroundWorker();
                mBrilaLixUpdateBackgroundWorker.DoWork += BrilaLixUpdateBackgroundWorker_DoWork;
                mBrilaLixUpdateBackgroundWorker.ProgressChanged += BrilaLixUpdateBackgroundWorker_ProgressChanged;
                mBrilaLixUpdateBackgroundWorker.RunWorkerCompleted += BrilaLixUpdateBackgroundWorker_RunWorkerCompleted;
                mBrilaLixUpdateBackgroundWorker.WorkerReportsProgress = true;
                mBrilaLixUpdateBackgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Handles the RunWorkerCompleted event of the BrilaLixUpdateBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs" /> instance containing the event data.</param>
        private static void BrilaLixUpdateBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A check or download that threw has no result to read.
            if (e.Error == null && e.Result != null)
            {
                BrilaLixUpdateData data = (BrilaLixUpdateData)e.Result;
                if (IsSignedByBrilaLix(data.UpdateDownloadLocation) &&
                     IsCheckSumValid(data.Md5, data.UpdateDownloadLocation))
                {
                    CustomMessageWindow messageWindow = new CustomMessageWindow();
                    messageWindow.AddButton(ButtonColors.Blue, LocaleStrings.GetLocalizedString("OK_TEXT", false), null, null);
                    messageWindow.mTitleText.Text = LocaleStrings.GetLocalizedString("BRILALIX_UPDATE_AVAILABLE", false);
                    messageWindow.mBodyTextBlock.Text = LocaleStrings.GetLocalizedString("VERSION", false) + ": " + data.ClientVersion + "\n" + data.UpdateDescription;
                    messageWindow.Owner = ParentWindow;
                    messageWindow.mCustomMessageBoxCloseButton.Visibility = Visibility.Hidden;
                    messageWindow.ShowDialog();
                    BrilalixProcessHelper.RunUpdateInstaller(data.UpdateDownloadLocation);
                    ParentWindow.Hide();
                }
                else
                {
                    try
                    {
                        Logger.Info("deleting updater file from location {0}", data.UpdateDownloadLocation);
                        File.Delete(data.UpdateDownloadLocation);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Got exception in deleting file ex:{0}", ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Handles the ProgressChanged event of the BrilaLixUpdateBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs" /> instance containing the event data.</param>
        private static void BrilaLixUpdateBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                BrilaLixUpdateData data = (BrilaLixUpdateData)e.UserState;
                if (data.IsForcedUpdate)
                {
                    mUpdateDownloadProgress = new UpdateDownloadProgress();
                    mUpdateDownloadProgress.mUpdateDownloadProgressPercentage.Content = "0%";
                    mUpdateDownloadProgress.Owner = ParentWindow;
                    mUpdateDownloadProgress.ShowDialog();
                }
            }
            else if (mUpdateDownloadProgress != null)
            {
                if (e.ProgressPercentage == 100)
                    mUpdateDownloadProgress.Hide();
                else
                {
                    mUpdateDownloadProgress.mUpdateDownloadProgressPercentage.Content = e.ProgressPercentage + "%";
                    mUpdateDownloadProgress.mUpdateDownloadProgressBar.Value = e.ProgressPercentage;
                }
            }
        }

        /// <summary>
        /// Handles the DoWork event of the BrilaLixUpdateBackgroundWorker control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
        private static void BrilaLixUpdateBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BrilaLixUpdateData data = BrilaLixUpdater.CheckForUpdate();
            if (data != null && data.IsUpdateAvailable)
            {
                if (File.Exists(data.UpdateDownloadLocation))
                {
                    e.Result = data;
                }
                else
                {
                    if (data.IsForcedUpdate && !data.IsFullInstaller)
                        mBrilaLixUpdateBackgroundWorker.ReportProgress(0, data);
                    BrilaLixUpdater.DownloadUpdate(data, mBrilaLixUpdateBackgroundWorker);
                    if (data.IsForcedUpdate)
                    {
                        e.Result = data;
                    }
                }
            }
        }

        /// <summary>
        /// Check for signature
        /// </summary>
        /// <param name="filePath"> path for downloaded file</param>
        /// <returns>result of file is from brilalix or not</returns>
        public static bool IsSignedByBrilaLix(string filePath)
        {
            Logger.Info("Checking if {0} is signed", filePath);
            bool success = false;
            try
            {
                X509Certificate clientCertificate = X509Certificate.CreateFromSignedFile(filePath);
                X509Certificate2 dalnerioCertificate = new X509Certificate2(clientCertificate);
                string issuerName = dalnerioCertificate.IssuerName.Name;
                Logger.Debug("Certificate issuer name is: " + issuerName);
                string subject = dalnerioCertificate.SubjectName.Name;
                Logger.Debug("Certificate issued by: " + subject);
                CultureInfo cInfo = CultureInfo.CurrentCulture;
                // The signer's own name must be the vendor's, not merely contain it.
                if (cInfo.CompareInfo.Compare(dalnerioCertificate.GetNameInfo(X509NameType.SimpleName, false),
                    "Dalnerio Systems, Inc.", CompareOptions.IgnoreCase) == 0)
                {
                    Logger.Info("File signed by BrilaLix");
                    // Both the certificate's chain and the file's signature over its contents must hold.
                    if (dalnerioCertificate.Verify() && IsFileSignatureValid(filePath))
                    {
                        Logger.Info("Certificate verified");
                        success = true;
                    }
                    else
                    {
                        Logger.Info("Certificate not verified");
                    }
                }
                else
                {     
                    Logger.Info("File not signed by BrilaLix");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("File not signed");
                Logger.Error(ex.ToString());
            }
            return success;
        }

        /// <summary>
        /// Checks the file's Authenticode signature with WinVerifyTrust, so a file altered after
        /// signing fails.
        /// </summary>
        private static bool IsFileSignatureValid(string filePath)
        {
            WinTrustFileInfo fileInfo = new WinTrustFileInfo();
            fileInfo.cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo));
            fileInfo.pcwszFilePath = filePath;
            WinTrustData trustData = new WinTrustData();
            trustData.cbStruct = Marshal.SizeOf(typeof(WinTrustData));
            trustData.dwUIChoice = 2;       // WTD_UI_NONE
            trustData.dwUnionChoice = 1;    // WTD_CHOICE_FILE
            trustData.pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            try
            {
                Marshal.StructureToPtr(fileInfo, trustData.pFile, false);
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref trustData) == 0;
            }
            finally
            {
                Marshal.DestroyStructure(trustData.pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(trustData.pFile);
            }
        }

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, ref WinTrustData data);

        /// <summary>
        /// Check for valid checksum
        /// </summary>
        /// <param name="md5Compare">md5  checksum to compare</param>
        /// <param name="filePath">path for updater exe </param>
        /// <returns> returns data is valid or not</returns>
        public static bool IsCheckSumValid(string md5Compare, string filePath)
        {
            Logger.Info("Checking for valid checksum");

            string actualMD5Hash = GetMD5HashFromFile(filePath);
            Logger.Info("Computed MD5: " + actualMD5Hash);
            if (string.Equals(md5Compare, actualMD5Hash, StringComparison.OrdinalIgnoreCase) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compute the MD5 hash of filename
        /// </summary>
        /// <param name="fileName">The filename of the file</param>
        /// <returns> computed MD5</returns>
        public static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
