/*
 * One row in the combo list, showing a combo's key and title with Edit and Delete links. Delete
 * opens a modal confirmation, and confirming runs DeleteCombo. DeleteCombo finds the matching
 * Combo in IMConfig.Instance.Primitives by comparing the displayed key and title text, removes it
 * and rebuilds the sidebar's combo list. Edit opens EditComboScriptControl in a modal
 * ContainerWindow and passes it the row's title and key text.
 */
using BrilaLix.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace BrilaLix.BrilaLixUI
{
	public partial class ComboList : UserControl
	{
		/// <summary>
		/// Created once in the constructor and handed to the confirmation dialog's Delete button.
		/// </summary>
		private EventHandler mDeleteComboClickedHandler;

		public ComboList()
		{
			this.InitializeComponent();
			BrilaLixUIBinding.Bind(this.mEditText, "STRING_EDIT", string.Empty);
			BrilaLixUIBinding.Bind(this.mDeleteText, "STRING_DELETE", string.Empty);
			this.mDeleteComboClickedHandler = new EventHandler(this.DeleteCombo);
		}

		private void mDeleteText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			CustomMessageWindow customMessageWindow = new CustomMessageWindow
			{
				ImageName = "macro_icon"
			};
			BrilaLixUIBinding.Bind(customMessageWindow.TitleTextBlock, "STRING_DELETE_COMBO_HEADER", string.Empty);
			BrilaLixUIBinding.Bind(customMessageWindow.BodyTextBlock, "STRING_DELETE_COMBO_BODY", string.Empty);
			customMessageWindow.AddButton(ButtonColors.Red, "STRING_DELETE", this.mDeleteComboClickedHandler, null, false, null);
			customMessageWindow.AddButton(ButtonColors.White, "STRING_CANCEL", null, null, false, null);
			customMessageWindow.Owner = BrilaLixUIUtils.LastActivatedWindow;
			// ShowDialog blocks until the dialog closes, so the dim overlay lasts exactly as long
			// as the dialog is open.
			BrilaLixUIUtils.LastActivatedWindow.ShowDimOverlay(null);
			customMessageWindow.ShowDialog();
			BrilaLixUIUtils.LastActivatedWindow.HideDimOverlay();
		}

		private void DeleteCombo(object sender, EventArgs e)
		{
			KMManager.GetInputmapperUserFilePath(BrilaLixUIUtils.LastActivatedWindow.mTopBar.mAppTabButtons.SelectedTab.PackageName);
			IMAction action = null;
			foreach (IMAction current in IMConfig.Instance.Primitives)
			{
				if (current.Type.Equals(KeyActionType.Combo))
				{
					Combo combo = current as Combo;
					// A combo matches when either the display string of its key, or the display
					// string of its localized key name, equals the row's key text.
					if (IMAPKeys.GetStringForUI(combo.Key).Equals(this.mComboKey.Text.ToString()) || IMAPKeys.GetStringForUI(LocaleStrings.GetLocalizedString(Constants.ImapLocaleStringsConstant + combo.Key, false)).Equals(this.mComboKey.Text.ToString()))
					{
						if (IMConfig.Instance.GetUIString(combo.Description).Equals(this.mComboTitleText.Text.ToString()))
						{
							// The loop has no break, so when several combos match, only the last
							// one found is removed.
							action = current;
                            KeymapCanvasWindow.sIsDirty = true;
						}
					}
				}
			}
			IMConfig.Instance.Primitives.Remove(action);
			if (KMManager.CanvasWindow.SidebarWindow != null)
			{
				// Rebuilds every row from Primitives, so the deleted combo's row goes away.
				KMManager.CanvasWindow.SidebarWindow.mComboControl.AddGridComponents();
			}
		}

		private void mEditText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			EditComboScriptControl content = new EditComboScriptControl(this.mComboTitleText.Text, this.mComboKey.Text);
			ContainerWindow containerWindow = new ContainerWindow(BrilaLixUIUtils.LastActivatedWindow, content, 470.0, 420.0, false, false)
			{
				Owner = KMManager.CanvasWindow
			};
			containerWindow.ShowDialog();
		}
	}
}
