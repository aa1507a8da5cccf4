/*
 * Shows a dialog that takes a key or mouse button and a name for a recorded combo, then adds a
 * Combo primitive to the shared IMConfig. A key or mouse press in the key box sets keyValue or the
 * box Tag and rebinds the box text. That text change fires the duplicate check against existing
 * primitives. Save reads keyValue first and falls back to Tag, then turns the pending JSON in
 * KMManager.mComboEvents into the combo's events and refreshes the sidebar grid. Both cancel paths
 * clear those pending events, and save and cancel report their outcome through static KMManager
 * flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BrilaLix.Common;
using Newtonsoft.Json;

namespace BrilaLix.BrilaLixUI
{
    public partial class SaveComboWindow : UserControl
    {
        /// <summary>
        /// Last keyboard key chosen. It is Key.None after a mouse button or Backspace, which makes
        /// save read the box Tag instead.
        /// </summary>
        Key keyValue;

        internal string mDescription = string.Empty;
        
        internal string mKeyName = string.Empty;

        public SaveComboWindow()
        {
            InitializeComponent();
            BrilaLixUIBinding.Bind(mHeaderText, "STRING_SAVE_COMBO", string.Empty);
            BrilaLixUIBinding.Bind(mBodyText, "STRING_SAVE_COMBO_BODY", string.Empty);
            BrilaLixUIBinding.Bind(mCancelBtn, "STRING_CANCEL", string.Empty);
            BrilaLixUIBinding.Bind(mSaveBtn, "STRING_SAVE", string.Empty);
            // Turning the input method off lets each key press reach PreviewKeyDown as a plain key
            // rather than going through IME composition.
            InputMethod.SetIsInputMethodEnabled(mKeyTextBox, false);
            mKeyTextBox.Visibility = Visibility.Visible;
            mComboPropertyName.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Compares the box text with every Key-prefixed property of each candidate primitive. The
        /// break leaves only the inner loop, so scanning goes on, but this method only ever shows
        /// the warning and never hides it.
        /// </summary>
        private void CheckForDuplicateKey()
        {
            foreach (IMAction action in IMConfig.Instance.Primitives)
            {
                // A primitive is a candidate when its type is not None and either no scheme is
                // selected, it has no tags, or its tags include the selected scheme's tag.
                if (action.Type != KeyActionType.None && 
                    (IMSchemes.mLastSelected == null || action.Tags == null ||
                    action.Tags.Contains(IMSchemes.mLastSelected.Tag)))
                {
                    foreach (var key in IMAction.DictPropertyInfo[action.Type])
                    {
                        if (key.Key.ToString().StartsWith("Key"))
                        {
                            if (mKeyTextBox.Text.Equals(action[key.Key].ToString()))
                            {
                                mDuplicateKeyWarning.Visibility = Visibility.Visible;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Alt combinations arrive as Key.System with the real key in SystemKey, so that case is
        /// tested first. Backspace reaches the clearing branch only if it is not itself in
        /// mDictKeys, and other unknown keys are ignored. Handled is always set, so no character is
        /// typed, and the text changes only through binding.
        /// </summary>
        private void mKeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && IMAPKeys.mDictKeys.ContainsKey(e.SystemKey))
            {
                keyValue = e.SystemKey;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + IMAPKeys.GetStringForUI(e.SystemKey));
            }
            else if (IMAPKeys.mDictKeys.ContainsKey(e.Key))
            {
                keyValue = e.Key;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + IMAPKeys.GetStringForUI(e.Key));
            }
            else if (e.Key == Key.Back)
            {
                keyValue = Key.None;
                mKeyTextBox.Tag = null;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + string.Empty);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The warning is collapsed first because the scan can only make it visible, so a binding
        /// that is no longer a duplicate clears it.
        /// </summary>
        private void mKeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            mDuplicateKeyWarning.Visibility = Visibility.Collapsed;
            CheckForDuplicateKey();
        }

        /// <summary>
        /// The close picture does the same as Cancel.
        /// </summary>
        private void CustomPictureBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            KMManager.sIsCancelComboClicked = true;
            KMManager.mComboEvents = string.Empty;
            BrilaLixUIUtils.CloseContainerWindow(this);
        }

        private void mCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            KMManager.sIsCancelComboClicked = true;
            KMManager.mComboEvents = string.Empty;
            BrilaLixUIUtils.CloseContainerWindow(this);
        }

        /// <summary>
        /// If any step throws, the error is logged and the window stays open, with
        /// sIsSaveComboClicked already set.
        /// </summary>
        private void mSaveBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                KMManager.sIsSaveComboClicked = true;

                Combo combo = new Combo();
                // A mouse button clears keyValue and is stored in the Tag under the same name used
                // for display; Backspace clears both.
                if (keyValue == Key.None)
                {
                    if (mKeyTextBox.Tag != null)
                    {
                        combo.Key = mKeyTextBox.Tag.ToString();
                    }
                    else
                    {
                        combo.Key = string.Empty;
                    }
                }
                else
                {
                    // The stored name comes from GetStringForFile, while the box shows the
                    // GetStringForUI form.
                    combo.Key = IMAPKeys.GetStringForFile(keyValue);
                }
                combo.Description = mComboPropertyName.Text;
                // mComboEvents holds the recorded events as JSON. Deserializing it without a
                // target type gives a generic JSON object rather than a typed list.
                var comboEvents = JsonConvert.DeserializeObject(KMManager.mComboEvents);
                combo.Type = KeyActionType.Combo;
                combo.Events = comboEvents;

                IMConfig.Instance.Primitives.Add(combo);
                IMConfig.Instance.AddString(combo.Description);

                BrilaLixUIUtils.CloseContainerWindow(this);
                // The grid is rebuilt and the canvas marked dirty only while the sidebar exists.
                // The combo is added to the config either way.
                if (KMManager.CanvasWindow.SidebarWindow != null)
                {
                    KMManager.CanvasWindow.SidebarWindow.mComboControl.AddGridComponents();
                    KeymapCanvasWindow.sIsDirty = true;
                }
                // Resets the key so a reused control does not carry it into the next save.
                keyValue = Key.None;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in assigning key to combo: " + ex.ToString());
            }
        }

        private void mKeyTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the first pressed button in this order is taken, in place of a pressed key.
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                mKeyTextBox.Tag = "MouseMButton";
                keyValue = Key.None;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + "MouseMButton");
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                mKeyTextBox.Tag = "MouseRButton";
                keyValue = Key.None;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + "MouseRButton");
            }
            else if (e.XButton1 == MouseButtonState.Pressed)
            {
                e.Handled = true;
                mKeyTextBox.Tag = "MouseXButton1";
                keyValue = Key.None;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + "MouseXButton1");
            }
            else if (e.XButton2 == MouseButtonState.Pressed)
            {
                e.Handled = true;
                mKeyTextBox.Tag = "MouseXButton2";
                keyValue = Key.None;
                BrilaLixUIBinding.Bind(mKeyTextBox, Constants.ImapLocaleStringsConstant + "MouseXButton2");
            }

            // A left press passes through until the box has keyboard focus, and from then on it is
            // swallowed. Unlike the other buttons, it never becomes the binding.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (mKeyTextBox.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                }
            }
        }
    }
}
