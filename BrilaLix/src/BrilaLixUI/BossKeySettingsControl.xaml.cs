/*
 * Lets the user pick a single letter as the boss key and keeps the text box, the stored setting
 * and the global keyboard hook in step. The constructor shows the key stored in RegistryManager.
 * The keydown, text-input and text-changed handlers then either save a letter, by writing
 * RegistryManager.Instance.BossKey and calling GlobalKeyBoardMouseHooks.SetKey, or clear it, by
 * storing an empty string and calling UnsetKey. Rejected input puts the stored key back into the
 * box and shows a modal prompt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    public partial class BossKeySettingsControl : UserControl
    {
        public BossKeySettingsControl()
        {
            InitializeComponent();
            // The control starts hidden, so it stays invisible until other code changes its
            // Visibility.
            this.Visibility = Visibility.Hidden;

            string bossKeyName = RegistryManager.Instance.BossKey;
            // A stored value of the literal text "null" counts as no key, just like null or empty,
            // and leaves the box as the XAML sets it.
            if (!string.IsNullOrEmpty(bossKeyName) && bossKeyName != "null")
            {
                BossKeyText.Text = bossKeyName;
            }

            // With the IME off, input reaches the box as plain keys and text instead of composed
            // strings.
            InputMethod.SetIsInputMethodEnabled(BossKeyText, false);
        }

        private void ShowErrorPrompt()
        {
            CustomMessageWindow window = new CustomMessageWindow();
            window.AddButton(ButtonColors.Red, "STRING_OK", null);
            BrilaLixUIBinding.Bind(window.BodyTextBlock, "STRING_INVALID_CHARACTER", "");
            window.Owner = Window.GetWindow(this);
            window.ShowDialog();
        }

        /// <summary>
        /// Backspace clears both the stored key and the global hook. A letter A-Z with no modifiers
        /// is saved to settings and to the hook, and shown once: the key is handled, so it types
        /// nothing more. Any other key without modifiers shows the prompt. Bare Ctrl or Alt
        /// presses, and keys pressed with a modifier, are ignored without a prompt.
        /// </summary>
        private void BossKeyText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string key = e.Key.ToString();

            if (e.Key == Key.Back)
            {
                RegistryManager.Instance.BossKey = string.Empty;
                GlobalKeyBoardMouseHooks.UnsetKey();
                return;
            }

            if (e.Key >= Key.A && e.Key <= Key.Z && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                string keyVal = key.ToUpperInvariant();
                BossKeyText.Text = keyVal;
                RegistryManager.Instance.BossKey = keyVal;
                GlobalKeyBoardMouseHooks.SetKey(keyVal);
                e.Handled = true;
            }
            else if (e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && e.Key != Key.LeftAlt && 
                    e.Key != Key.RightAlt && e.KeyboardDevice.Modifiers == ModifierKeys.None)
            {
                // The box is reset to the stored key before the modal prompt opens and again after
                // it closes.
                BossKeyText.Text = RegistryManager.Instance.BossKey;
                ShowErrorPrompt();
                BossKeyText.Text = RegistryManager.Instance.BossKey;
                e.Handled = true;
            }
          }

        private void BossKeyText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string key = e.Text;
            // An empty composition counts as a clear: the setting and the hook are both removed.
            if (key == string.Empty)
            {
                RegistryManager.Instance.BossKey = string.Empty;
                GlobalKeyBoardMouseHooks.UnsetKey();
            }
            else if (key.Length == 1 && BrilaLixUIUtils.IsAlphabet(key[0]))
            {
                string keyVal = key.ToUpperInvariant();
                BossKeyText.Text = keyVal;
                RegistryManager.Instance.BossKey = keyVal;
                GlobalKeyBoardMouseHooks.SetKey(keyVal);
            }
            else
            {
                BossKeyText.Text = RegistryManager.Instance.BossKey;
                ShowErrorPrompt();
                BossKeyText.Text = RegistryManager.Instance.BossKey;
                // Marking the event handled keeps the rejected text out of the box.
                e.Handled = true;
            }
        }

        private void BossKeyText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A box that is empty or holds only whitespace, for example after selecting and
            // deleting the key, clears the setting and the hook.
            if (string.IsNullOrEmpty(BossKeyText.Text.Trim()))
            {
                BossKeyText.Text = string.Empty;
                RegistryManager.Instance.BossKey = string.Empty;
                GlobalKeyBoardMouseHooks.UnsetKey();
            }
        }
    }   
}
