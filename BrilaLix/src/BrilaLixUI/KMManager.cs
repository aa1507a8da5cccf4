using System.IO;
using BrilaLix.Common;
using Newtonsoft.Json;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The key-map editing state: the canvas window, combo recording, and the user's key-map file
    /// of the app being edited.
    /// </summary>
    internal static class KMManager
    {
        internal const string ParserVersion = "17";

        private static readonly JsonSerializerSettings sSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            Formatting = Formatting.Indented
        };

        private static MainWindow sWindow;
        private static string sPackageName;

        internal static KeymapCanvasWindow CanvasWindow;
        internal static bool sIsComboRecordingOn;
        internal static bool sIsSaveComboClicked;
        internal static bool sIsCancelComboClicked;

        /// <summary>
        /// The events of the combo recorded last: the frontend's answer to stopRecordingCombo.
        /// </summary>
        internal static string mComboEvents = string.Empty;

        internal static string GetInputmapperUserFilePath(string packageName)
        {
            return Path.Combine(RegistryManager.Instance.DataDir, "UserData", "InputMapper", "UserFiles", packageName + ".cfg");
        }

        /// <summary>
        /// Opens the advanced key-map settings (canvas and sidebar) on the user's key map of the
        /// window's current app.
        /// </summary>
        internal static void ShowAdvancedSettings(MainWindow window)
        {
            if (CanvasWindow != null)
                CanvasWindow.Close();
            sWindow = window;
            sPackageName = window.mTopBar.mAppTabButtons.SelectedTab.PackageName;
            string path = GetInputmapperUserFilePath(sPackageName);
            IMConfig.Instance = File.Exists(path) ? JsonConvert.DeserializeObject<IMConfig>(File.ReadAllText(path), sSettings) : new IMConfig();
            CanvasWindow = new KeymapCanvasWindow(window);
            CanvasWindow.Show();
        }

        /// <summary>
        /// Writes the key map to the user's file; the frontend may be told to load it again and
        /// the canvas closed. Unless the frontend is told now, closing the canvas tells it.
        /// </summary>
        internal static void SaveIMActions(bool reloadFrontend, bool closeCanvas)
        {
            string path = GetInputmapperUserFilePath(sPackageName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(IMConfig.Instance, sSettings));
            KeymapCanvasWindow.sIsDirty = !reloadFrontend;
            if (reloadFrontend)
                sWindow.mFrontendHandler.SendFrontendRequestAsync("reloadKeyMapping", null);
            if (closeCanvas && CanvasWindow != null)
                CanvasWindow.Close();
        }
    }
}
