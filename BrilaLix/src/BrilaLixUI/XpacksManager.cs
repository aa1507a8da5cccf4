/*
 * Loads a JSON list of package-to-URL entries from the local cloud directory, then downloads,
 * extracts and tracks per-package archives under the xpacks directory. The singleton runs
 * Initialize once, before it is published, to fill XpacksList. DownloadContentAsync looks up the
 * package's URL on a background thread, creates the package folder and downloads a .7z into it for
 * ExtractXpack. Results update the app icon through the window's dispatcher, and failures go
 * through RevertXpackStateWhenError, which deletes the folder.
 */
using CodeTitans.JSon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BrilaLix.Common;
using System.Threading;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The XpacksManager reads the Xpack JSON from the cloud storage and downloads the xpacks.
    /// </summary>
    internal sealed class XpacksManager
    {
        private static object syncRoot = new Object();
        /// <summary>
        /// Marked volatile so a thread reading outside the lock sees the instance only after
        /// Initialize has run on it.
        /// </summary>
        private static volatile XpacksManager sInstance;
        internal static event Action XPacksUpdated;
        private XpacksManager () 
        { }

        public static XpacksManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test keeps two racing threads from both constructing and loading
                // it.
                if (sInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (sInstance == null)
                        {
                            XpacksManager instance = new XpacksManager();
                            instance.Initialize();
                            sInstance = instance;
                        }
                    }
                }

                return sInstance;
            }

        }

        /// <summary>
        /// Stays null when the JSON file is absent or fails to load, and DownloadContentAsync then
        /// does nothing.
        /// </summary>
        public IEnumerable<XpacksContext> XpacksList { get; private set; }

        /// <summary>
        /// Path of xpacks json file on local cloud storage.
        /// </summary>
        private static string XpacksFilePath => Path.Combine(Strings.CloudDirectory, Strings.XpacksFileName);

        /// <summary>
        /// Loads Xpack info from local cloud storage.
        /// </summary>
        internal void Initialize()
        {
            try
            {
                if (File.Exists(XpacksFilePath))
                {
                    using (TextReader reader = new StreamReader(XpacksFilePath))
                    {
                        Logger.Info("Loading Xpacks from " + XpacksFilePath);
                        var xpacksReader = new JSonReader();
                        IJSonObject xpacks = xpacksReader.ReadAsJSonObject(reader);
                        // The whole JSON document is converted into XpacksContext entries; an
                        // error here is logged below and leaves XpacksList unset.
                        XpacksList = xpacks.ToObjectValue<IEnumerable<XpacksContext>>();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error initializing Xpacks  " + ex.ToString());
            }
        }

        /// <summary>
        /// Checks if (xpack/app) folder is present locally for given appPackage
        /// </summary>
        internal bool IsXpackDownloaded(string appPackage)
        {
            // True only when the package name passes the directory check and its folder holds an
            // "xpack" subfolder.
            return IsWithinXpacksDirectory(appPackage) && Directory.Exists(Path.Combine(Strings.XpacksDirectory, appPackage + "\\xpack"));
        }

        /// <summary>
        /// Checks that the folder for the given package resolves to a location below the xpacks directory.
        /// </summary>
        private static bool IsWithinXpacksDirectory(string packageName)
        {
            if (string.IsNullOrEmpty(packageName))
                return false;
            // The base path gets exactly one trailing separator, so a sibling such as C:\Xpacks2
            // is not accepted as a prefix match; with base C:\Xpacks, "..\Other" resolves to
            // C:\Other and "." resolves to C:\Xpacks itself, and both return false.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(Strings.XpacksDirectory) ? "." : Strings.XpacksDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(Strings.XpacksDirectory, packageName));
            return target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Download Xpack folder if Xpack is present on cloud.
        /// Get the xpack Url configured for the app package and download the latest content from cloud,
        /// </summary>
        internal void DownloadContentAsync(MainWindow parentWindow , string appPackage, string url)
        {
            
            // The lookup and the download both run on a background thread, so the call returns at
            // once and this thread does not keep the process alive.
            Thread downloadThread = new Thread(() =>
            {
                if (Instance.XpacksList == null)
                    return;

                // Deferred query: it is re-evaluated against Instance.XpacksList at Count, at
                // First and in the error callback, and only the first match's URL is used.
                IEnumerable<XpacksContext> xpacks = from b in Instance.XpacksList where b.AppPackage == appPackage select b;

                // An existing package folder blocks a new download while one runs; a failed
                // attempt removes its folder, so a later call downloads again.
                if (xpacks.Count() > 0 && IsWithinXpacksDirectory(appPackage) && !Directory.Exists(Path.Combine(Strings.XpacksDirectory, appPackage)))
                {
                        Directory.CreateDirectory(Path.Combine(Strings.XpacksDirectory, appPackage));
                        // The archive is saved inside the package folder, which is also the
                        // extraction target in ExtractXpack.
                        string zipDownloadPath = Path.Combine(Strings.XpacksDirectory, appPackage + "\\" + appPackage + ".7z");

                        Downloader downloader = new Downloader(1, xpacks.First().XpackUrl, zipDownloadPath);
                        AppIcon icon = null;
                        if (parentWindow != null)
                        {
                             icon = parentWindow.mWelcomeTab.mHomeApp.GetAppIcon(appPackage);
                            // Dispatcher.Invoke runs the icon change on the UI thread and blocks
                            // this thread until it is done.
                            parentWindow.Dispatcher.Invoke(new Action(() =>
                            {
                                icon.mXPackImage.ImageName = "xpack_downloading";
                            }));
                        }
                        // The three callbacks handle progress (logged only), completion with the
                        // saved file path, and errors.
                        downloader.Download(
                        delegate (int percent) { Logger.Info("xpack download % {0}", percent); },
                        delegate (string filePath)
                        {
                            // Only a successful extraction sets the downloaded image; a false
                            // result takes the same revert path as a download error.
                            if (ExtractXpack(zipDownloadPath, appPackage))
                            {
                                if (parentWindow != null)
                                {
                                    parentWindow.Dispatcher.Invoke(new Action(() =>
                                    {
                                        icon.mXPackImage.ImageName = "xpack_downloaded";
                                    }));
                                }
                                Logger.Info("xpack download completed for file path {0}", filePath);
                            }
                            else
                            {
                                // The icon is reset and the package folder removed, so a later
                                // call for this package downloads it again.
                                RevertXpackStateWhenError(parentWindow, appPackage, icon);
                            }
                        },
                        delegate (Exception ex)   //On Error
                        {
                            Logger.Error("Failed to download xpack: {0}. err: {1}", xpacks.First().XpackUrl, ex.Message);
                            RevertXpackStateWhenError(parentWindow, appPackage, icon);
                        });
                }
            });
            downloadThread.IsBackground = true;
            downloadThread.Start();
        }

        /// <summary>
        /// Change UI to match error state, and remove the package folder of the failed attempt
        /// </summary>
        private void RevertXpackStateWhenError(MainWindow parentWindow, string appPackage, AppIcon icon)
        {
            try
            {
                // The recursive delete removes the archive and anything extracted; if it fails,
                // the failure is only logged and the icon is still reset.
                Directory.Delete(Path.Combine(Strings.XpacksDirectory, appPackage), true);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not remove Xpack folder for package " + appPackage + ". Error: " + ex.ToString());
            }
            // icon stays null when no window was passed, so there is nothing to reset.
            if (parentWindow != null && icon != null)
            {
                parentWindow.Dispatcher.Invoke(new Action(() =>
                {
                    icon.mXPackImage.ImageName = "xpack_download";
                }));
            }
        }

        /// <summary>
        /// Extract Zip file (Xpack) downloaded from cloud got corresponding app package
        /// </summary>
        public bool ExtractXpack(string downloadPath, string packageName)
        {
            try
            {
                // Returns false without extracting when the archive is missing or the package name
                // resolves outside the xpacks directory.
                if (File.Exists(downloadPath) && IsWithinXpacksDirectory(packageName))
                {
                    int exitCode = MiscUtils.Extract7Zip(downloadPath, Path.Combine(Strings.XpacksDirectory, packageName));
                    // An exit code of 0 is treated as success; any other value is logged and the
                    // method returns false.
                    if (exitCode == 0)
                    {
                        // SetAttributesNormal is applied to the whole package folder, archive
                        // included, only after a clean extraction.
                        Utils.SetAttributesNormal(new DirectoryInfo(Path.Combine(Strings.XpacksDirectory, packageName)));
                        return true;
                    }
                    else
                    {
                        Logger.Error("Could not extract Xpack zip file for package " + packageName);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Could not extract Xpack zip file for package " + packageName + ". Error: " + ex.ToString());
            }

            return false;
        }
    }


    /// <summary>
    /// Represents one JSON entry; content_id falls back to "0" when absent, while app_pkg and
    /// xpack_url have no such setting.
    /// </summary>
    [JSonSerializable(AllowAllFields = true, IgnoreStatic = false)]
    class XpacksContext : IEquatable<XpacksContext>
    {
        [JSonMember("content_id", "0", SuppressThrowWhenMissing = true)]
        internal string ContentId;
        [JSonMember("app_pkg")]
        internal string AppPackage;
        [JSonMember("xpack_url")]
        internal string XpackUrl;

        /// <summary>
        /// Identity is ContentId plus AppPackage; XpackUrl is ignored, so two entries that differ
        /// only in URL are equal.
        /// </summary>
        public bool Equals(XpacksContext other)
        {
            if (other == null)
                return false;
            return ContentId == other.ContentId && AppPackage == other.AppPackage;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type must match, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals(obj as XpacksContext);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 13;
               hashCode = this.ContentId != null ? this.ContentId.GetHashCode() : 0;
                // unchecked lets the multiply wrap on overflow; both fields that Equals compares
                // feed the hash and a null counts as 0, so an entry with both fields null hashes
                // to 0.
                hashCode = (hashCode * 397) ^ (this.AppPackage != null ? this.AppPackage.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
