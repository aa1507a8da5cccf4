/*
 * Shows the stored boss key in a text box and lets the user edit and save it. The constructor
 * loads the value from RegistryManager. The Save grid's mouse handlers recolor its borders for
 * hover and press. On release, the handler validates the text. A valid key is written to the
 * registry, passed to GlobalKeyBoardMouseHooks, and the hosting window is closed. Otherwise a
 * modal error dialog appears and the control stays open.
 */
using BrilaLix.BrilaLixUI;
using BrilaLix.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrilaLix.renviNo.BrilaLixUI
{
	/// <summary>
	/// Interaction logic for BossKeyControl.xaml
	/// </summary>
	public partial class BossKeyControl : UserControl
	{
		public BossKeyControl()
		{
			this.InitializeComponent();
			string key = RegistryManager.Instance.BossKey;
			// A stored literal "null" counts as no key, so the text box keeps its XAML default.
			if (!string.IsNullOrEmpty(key) && key != "null")
			{
				BossKeyText.Text = key;
			}
			this.DataContext = LocaleStrings.DictLocalizedString;
		}

		private void SaveGrid_MouseEnter(object sender, MouseEventArgs e)
		{
			SaveOuterBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#32A9FF");
			SaveInnerBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#32A9FF");
		}

		private void SaveGrid_MouseLeave(object sender, MouseEventArgs e)
		{
			SaveOuterBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#008BEF");
			SaveInnerBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#008BEF");
		}

		private void SaveGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			SaveOuterBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#0878CF");
			SaveInnerBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#0878CF");
		}

		/// <summary>
		/// Restores the hover color, not the idle one, because the pointer is still over the grid
		/// after release.
		/// </summary>
		private void SaveGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			SaveOuterBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#32A9FF");
			SaveInnerBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#32A9FF");
			// Empty text passes, so clearing the box saves an empty key. "AB" fails on length, and
			// "B" passes only if IsAlphabet accepts it.
			if (string.IsNullOrEmpty(BossKeyText.Text) || (BossKeyText.Text.Length == 1 && BrilaLixUIUtils.IsAlphabet(BossKeyText.Text[0])))
			{
				RegistryManager.Instance.BossKey = BossKeyText.Text;
				GlobalKeyBoardMouseHooks.SetKey(BossKeyText.Text);
				BrilaLixUIUtils.CloseContainerWindow(this);
			}
			else
			{
				ShowErrorPrompt();
			}
		}

		private void ShowErrorPrompt()
		{
			CustomMessageWindow msgWindow = new CustomMessageWindow();
			msgWindow.AddButton(ButtonColors.Blue, LocaleStrings.GetLocalizedString("OK_TEXT", false), null, null);
			msgWindow.mBodyTextBlock.Text = LocaleStrings.GetLocalizedString("Invalid_Character", false);
			// Setting Owner ties the modal dialog to the window hosting this control.
			msgWindow.Owner = Window.GetWindow(this);
			msgWindow.ShowDialog();
		}

		private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			BrilaLixUIUtils.CloseContainerWindow(this);
		}
		private void BossKeyGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			BossKeyText.Focus();
		}
	}
}
