/*
 * Checks client rules with xUnit: how keys are saved and shown, single selection among key-map
 * schemes, and how xpacks are listed and kept inside their folder. It also covers instance display
 * names, shipped pictures and texts, and locale fallback. Several tests set shared state, such as
 * RegistryManager.Instance values and IMSchemes statics, that outlasts the test.
 */
using System.IO;
using System.Linq;
using System.Windows.Input;
using BrilaLix.BrilaLixUI;
using BrilaLix.Common;
using Xunit;

namespace BrilaLix.Tests
{
    /// <summary>
    /// The client's rules that load without WPF.
    /// </summary>
    public class ClientTests
    {
        [Theory]
        [InlineData(Key.Return, "Enter")]
        [InlineData(Key.RightShift, "Shift")]
        [InlineData(Key.Oem1, "Oem1")]
        [InlineData(Key.F11, "F11")]
        public void KeysAreSavedUnderTheirFileNames(Key key, string name)
        {
            // Return is saved as Enter and RightShift as Shift, while the other keys keep their
            // enum name.
            Assert.Equal(name, IMAPKeys.GetStringForFile(key));
        }

        [Theory]
        [InlineData("Return", "Enter")]
        [InlineData("Space", "Space")]
        [InlineData("1", "1")]
        [InlineData("MouseRButton", "MouseRButton")]
        [InlineData("", "")]
        public void KeyNamesShowAsTheirUINames(string key, string shown)
        {
            // Names without a UI alias come back unchanged, and an empty name gives empty text.
            Assert.Equal(shown, IMAPKeys.GetStringForUI(key));
        }

        [Fact]
        public void OnlyOneSchemeIsSelected()
        {
            IMSchemes moba = new IMSchemes { Tag = "moba" };
            IMSchemes wasd = new IMSchemes { Tag = "wasd" };
            // Selecting wasd must clear moba. mLastSelected tracks the one selected scheme, and
            // DictSchemes keeps each scheme under its Tag.
            moba.Selected = true;
            wasd.Selected = true;

            Assert.False(moba.Selected);
            Assert.Same(wasd, IMSchemes.mLastSelected);
            Assert.Same(moba, IMSchemes.DictSchemes["moba"]);
        }

        [Fact]
        public void XpacksComeFromTheCloudFileAndStayInTheirFolder()
        {
            string dataDir = TestProcess.NewFolder();
            // The test relies on CloudDirectory and XpacksDirectory lying under DataDir, so it
            // sets DataDir first in a new folder.
            RegistryManager.Instance.DataDir = dataDir;
            Directory.CreateDirectory(Strings.CloudDirectory);
            File.WriteAllText(Path.Combine(Strings.CloudDirectory, Strings.XpacksFileName),
                "[{\"app_pkg\": \"com.game\", \"xpack_url\": \"http://127.0.0.1/x.7z\"}, {\"content_id\": \"7\", \"app_pkg\": \"com.other\", \"xpack_url\": \"u\"}]");
            Directory.CreateDirectory(Path.Combine(Strings.XpacksDirectory, "com.game", "xpack"));
            Directory.CreateDirectory(Path.Combine(dataDir, "Xpacks2", "xpack"));

            XpacksManager xpacks = XpacksManager.Instance;

            // The first entry has no content_id and is expected to read as "0"; the second keeps
            // "7".
            Assert.Equal(new[] { "0", "7" }, xpacks.XpacksList.Select(x => x.ContentId));
            Assert.True(xpacks.IsXpackDownloaded("com.game"));
            // Xpacks2 is created beside the xpack folders, so "../Xpacks2" would reach it. Such a
            // name must count as not downloaded.
            Assert.False(xpacks.IsXpackDownloaded("../Xpacks2"));
            File.WriteAllText(Path.Combine(dataDir, "evil.7z"), "");
            // An archive given ".." as its package must not be extracted, so ExtractXpack is
            // expected to return false.
            Assert.False(xpacks.ExtractXpack(Path.Combine(dataDir, "evil.7z"), ".."));
        }

        [Fact]
        public void InstanceShowsItsGivenNameElseItsVmName()
        {
            // An empty display name is expected to fall back to the VM name.
            RegistryManager.Instance.Guest["Android_1"].DisplayName = "";
            RegistryManager.Instance.Guest["Android_2"].DisplayName = "Work";

            Assert.Equal("Android_1", BrilaLix.Common.Utils.GetDisplayName("Android_1"));
            Assert.Equal("Work", BrilaLix.Common.Utils.GetDisplayName("Android_2"));
        }

        [Fact]
        public void ClickableControlsShipTheirPicturesAndTexts()
        {
            // Each picture must sit in the Assets folder next to the test binaries; the assert
            // message names the missing one.
            foreach (string name in new[] { "preferences", "keymap", "keymapswitch", "keymapswitch_off", "translucent_controls", "translucent_controls_off", "close", "settings", "xpack_download" })
                Assert.True(File.Exists(Path.Combine(TestProcess.BinDir, "Assets", name + ".png")), name);
            // The two-argument call gives back the key itself when no text exists, as the last
            // test shows, so a differing result proves the text is present.
            foreach (string key in new[] { "STRING_EDIT", "STRING_DELETE", "STRING_RECORD", "STRING_STOP_RECORDING", "STRING_SAVE_COMBO", "STRING_START_PLAYING" })
                Assert.NotEqual(key, LocaleStrings.GetLocalizedString(key, false));
        }

        [Fact]
        public void MissingLocaleKeyComesBackAsItself()
        {
            // An unknown locale must still yield the expected "OK". A key defined nowhere comes
            // back as itself.
            RegistryManager.Instance.UserSelectedLocale = "xx-XX";
            Assert.Equal("OK", LocaleStrings.GetLocalizedString("STRING_OK"));
            Assert.Equal("STRING_NO_SUCH_KEY", LocaleStrings.GetLocalizedString("STRING_NO_SUCH_KEY", false));
        }
    }
}
