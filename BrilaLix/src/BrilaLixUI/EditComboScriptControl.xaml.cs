/*
 * Edits one combo action: its name, its trigger key and its event script. The constructor finds
 * the combo in IMConfig.Instance.Primitives and fills the fields from it. The key box records
 * either a keyboard key in mKeyValue or a mouse button name in its Tag. On save the script is
 * parsed as JSON, and the events, description and key are written back into the matching combo.
 * Save then marks the canvas dirty, refreshes the sidebar grid when it exists and persists through
 * KMManager.SaveIMActions. mComboName and mComboKey hold the identity that each save uses to find
 * the combo again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    public partial class EditComboScriptControl : UserControl
    {
        /// <summary>
        /// The name and UI-form key that the save loop matches against; a successful save updates
        /// the key.
        /// </summary>
        private string mComboName = string.Empty;
        private string mComboKey = string.Empty;
        /// <summary>
        /// The last keyboard key accepted since the last save; Key.None means none, and a mouse
        /// button choice or Backspace also sets it to None.
        /// </summary>
        private Key mKeyValue;

        public EditComboScriptControl(string macroName, string macroKey)
        {
            InitializeComponent();
            BrilaLixUIBinding.Bind(mHeaderText, "STRING_EDIT_COMBO", string.Empty);
            BrilaLixUIBinding.Bind(mSaveBtn, "STRING_SAVE", string.Empty);
            InputMethod.SetIsInputMethodEnabled(mKeyTextBox, false);
            PopulateScript(macroName, macroKey);
            mComboName = macroName;
            mComboKey = macroKey;
        }

        private void PopulateScript(string macroName, string macroKey)
        {
            mComboPropertyName.Text = macroName;
            string userFilePath = KMManager.GetInputmapperUserFilePath(
                BrilaLixUIUtils.LastActivatedWindow.mTopBar.mAppTabButtons.SelectedTab.PackageName);
            foreach (IMAction action in IMConfig.Instance.Primitives)
            {
                // Only actions of type Combo are considered.
                if (action.Type.Equals(KeyActionType.Combo))
                {
                    var combo = action as Combo;
                    // A combo matches if its UI key equals macroKey alone, or if both its
                    // localized key and its UI description match. Every match writes the fields
                    // again, so if several combos match, the last one in the list is shown.
                    if (IMAPKeys.GetStringForUI(combo.Key).Equals(macroKey)
                    ||
                    (IMAPKeys.GetStringForUI(LocaleStrings.GetLocalizedString(Constants.ImapLocaleStringsConstant + combo.Key, false)).Equals(macroKey.ToString())
                    && IMConfig.Instance.GetUIString(combo.Description).Equals(macroName.ToString())))
                    {
                        // The key is shown through a locale binding made of the locale prefix and
                        // the key's UI name.
                        BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + IMAPKeys.GetStringForUI(combo.Key.ToString()));
                        // The events are shown as text, and save parses that same text back as
                        // JSON.
                        mScriptText.Text = combo.Events.ToString();
                        mComboPropertyName.Visibility = Visibility.Visible;
                        mComboPropertyName.Text = combo.Description;
                    }
                }
            }
        }

        void mSaveBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var macroNameFromUI = mComboName;
                var macroKeyFromUI = mComboKey;
                string userFilePath = KMManager.GetInputmapperUserFilePath(
                    BrilaLixUIUtils.LastActivatedWindow.mTopBar.mAppTabButtons.SelectedTab.PackageName);
                foreach (IMAction action in IMConfig.Instance.Primitives)
                {
                    if (action.Type.Equals(KeyActionType.Combo))
                    {
                        var combo = action as Combo;
                        // This is the same match rule as PopulateScript, applied to the stored
                        // identity instead of the constructor arguments.
                        if ((IMAPKeys.GetStringForUI(combo.Key).Equals(macroKeyFromUI))
                        ||
                        (IMAPKeys.GetStringForUI(LocaleStrings.GetLocalizedString(Constants.ImapLocaleStringsConstant + combo.Key, false)).Equals(macroKeyFromUI.ToString())
                        && IMConfig.Instance.GetUIString(combo.Description).Equals(macroNameFromUI.ToString())))
                        {
                            // The script is parsed before anything is assigned, so a malformed
                            // script throws here and leaves this combo unchanged; the catch below
                            // reports the error.
                            object json = JsonConvert.DeserializeObject(mScriptText.Text.ToString());
                            combo.Type = KeyActionType.Combo;
                            combo.Events = null;
                            combo.Events = json;
                            combo.Description = mComboPropertyName.Text.ToString();
                            KeymapCanvasWindow.sIsDirty = true;
                            // Key.None means no key was pressed since the last save: a mouse
                            // button picked in the box is stored by the name in its Tag, a box that
                            // Backspace emptied clears the key, else the key stays. A pressed key is
                            // stored in file form.
                            if (mKeyValue == Key.None)
                            {
                                if (mKeyTextBox.Tag != null)
                                {
                                    // The Tag holds a mouse button name such as "MouseRButton",
                                    // and it is stored as the key just as it is.
                                    combo.Key = mKeyTextBox.Tag.ToString();
                                }
                                else if (mKeyTextBox.Text.Length == 0)
                                {
                                    combo.Key = string.Empty;
                                }
                            }
                            else
                            {
                                // A pressed key is converted to file form, while matching and
                                // display use UI form.
                                combo.Key = IMAPKeys.GetStringForFile(mKeyValue);
                            }

                            // The sidebar grid is rebuilt only when the sidebar window exists.
                            if (KMManager.CanvasWindow.SidebarWindow != null)
                            {
                                KMManager.CanvasWindow.SidebarWindow.mComboControl.AddGridComponents();
                            }

                            // Reset so a later save without a new keypress keeps this key.
                            // mComboKey takes the new key in UI form so later saves still match
                            // this combo.
                            mKeyValue = Key.None;
                            mComboKey= IMAPKeys.GetStringForUI(combo.Key);
                            // Persists all actions after each matching combo is updated.
                            KMManager.SaveIMActions(false, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in the loop, including a JSON parse error, shows this
                // dialog over the canvas window and is logged.
                CustomMessageWindow messageWindow = new CustomMessageWindow();
                messageWindow.AddButton(ButtonColors.Blue, "STRING_OK", null);
                messageWindow.TitleTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_INVALID_FORMAT_HEADER", false);
                messageWindow.BodyTextBlock.Text = LocaleStrings.GetLocalizedString("STRING_SAVE_KEY_SEQUENCE_ERROR", false);
                messageWindow.Owner = KMManager.CanvasWindow;
                messageWindow.ShowDialog();
                Logger.Error("Error in saving combo script: " + ex.ToString());
            }
        }

        private void CustomPictureBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the mouse on the picture box closes the window that holds this control.
            BrilaLixUIUtils.CloseContainerWindow(this);
        }

        /// <summary>
        /// With Alt held, WPF reports Key.System and puts the real key in SystemKey. Only keys
        /// listed in IMAPKeys.mDictKeys are accepted, in place of a mouse button, and Backspace
        /// clears the choice. Every key is marked handled so typed text never reaches the box.
        /// </summary>
        private void mKeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && IMAPKeys.mDictKeys.ContainsKey(e.SystemKey))
            {
                mKeyValue = e.SystemKey;
                mKeyTextBox.Tag = null;

                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + IMAPKeys.GetStringForUI(e.SystemKey));
            }
            else if (IMAPKeys.mDictKeys.ContainsKey(e.Key))
            {
                mKeyValue = e.Key;
                mKeyTextBox.Tag = null;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + IMAPKeys.GetStringForUI(e.Key));
            }
            else if (e.Key == Key.Back)
            {
                mKeyValue = Key.None;
                mKeyTextBox.Tag = null;
                // After Backspace both mKeyValue and Tag are cleared, so the next save clears the
                // combo key only if the box text is then empty.
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + string.Empty);
            }

            // Every key is swallowed, including keys that are not accepted, so typing never
            // changes the box directly.
            e.Handled = true;
        }

        private void mKeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckForDuplicateKey();
        }

        private void CheckForDuplicateKey()
        {
        }

        /// <summary>
        /// The middle, right and X buttons can be trigger keys. The button name goes into Tag, in
        /// place of a pressed key, and is shown through the locale binding. The checks run in
        /// order, so when several buttons are down only the first one listed is taken.
        /// </summary>
        private void mKeyTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                mKeyTextBox.Tag = "MouseMButton";
                mKeyValue = Key.None;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + "MouseMButton");
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                mKeyTextBox.Tag = "MouseRButton";
                mKeyValue = Key.None;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + "MouseRButton");
            }
            else if (e.XButton1 == MouseButtonState.Pressed)
            {
                e.Handled = true;
                mKeyTextBox.Tag = "MouseXButton1";
                mKeyValue = Key.None;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + "MouseXButton1");
            }
            else if (e.XButton2 == MouseButtonState.Pressed)
            {
                e.Handled = true;
                mKeyTextBox.Tag = "MouseXButton2";
                mKeyValue = Key.None;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + "MouseXButton2");
            }

            // A left click is handled only when the box already has focus, so a first click can
            // still give the box focus.
            if (e.LeftButton == MouseButtonState.Pressed && mKeyTextBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
            }
        }
    }
}
