/*
 * Sidebar panel for recording and listing combos. AddGridComponents rebuilds one ComboList row per
 * Combo in IMConfig.Instance.Primitives and switches between the list and the empty-state panels.
 * Record hides the canvas, disables the sidebar controls, sets KMManager.sIsComboRecordingOn and
 * asks the frontend to start recording. Stop reverses this, opens SaveComboWindow, and then reads
 * static KMManager flags to choose which panel to show. Cancel during a recording asks for
 * confirmation before DiscardRecording stops it without saving.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrilaLix.Common;
namespace BrilaLix.BrilaLixUI
{
	public partial class ComboSequenceControl : UserControl
	{
		private StackPanel mComboListStackPanel;

		public ComboSequenceControl()
		{
			this.InitializeComponent();
			BrilaLixUIBinding.Bind(this.mRecordingBtn, "STRING_RECORD", string.Empty);
			BrilaLixUIBinding.Bind(this.mStopRecordingBtn, "STRING_STOP_RECORDING", string.Empty);
			BrilaLixUIBinding.Bind(this.mCancelBtn, "STRING_CANCEL", string.Empty);
			// AddGridComponents needs the scroll viewer's content to be a StackPanel, because the
			// as cast gives null otherwise.
			this.mComboListStackPanel = (this.mComboListScrollbar.Content as StackPanel);
			this.AddGridComponents();
		}

		public void AddGridComponents()
		{
			// Clearing first lets this method be called again to refresh the list without
			// duplicating rows.
			this.mComboListStackPanel.Children.Clear();
			foreach (IMAction current in IMConfig.Instance.Primitives)
			{
				if (current.Type.Equals(KeyActionType.Combo))
				{
					Combo combo = current as Combo;
					ComboList comboList = new ComboList();
					// The key label is bound through a localization key made of the locale prefix
					// plus the key's display string; for example, if "Subtract" parses to
					// Key.Subtract, the suffix is "Sub".
					BrilaLixUIBinding.Bind(comboList.mComboKey, Constants.ImapLocaleStringsConstant + IMAPKeys.GetStringForUI(combo.Key.ToString()), string.Empty);
					comboList.mComboTitleText.Text = IMConfig.Instance.GetUIString(combo.Description.ToString());
					this.mComboListStackPanel.Children.Add(comboList);
					this.mComboListStackPanel.Visibility = Visibility.Visible;
					this.mComboListScrollbar.Visibility = Visibility.Visible;
				}
			}
			// With at least one row, the empty-state border is hidden and the cancel info grid is
			// shown; with no rows it is the reverse. mRecordCombo is hidden in both cases.
			if (this.mComboListStackPanel.Children.Count > 0)
			{
				this.mNoCombosGridBorder.Visibility = Visibility.Hidden;
				this.mRecordCombo.Visibility = Visibility.Hidden;
				this.mCancelComboInfoGrid.Visibility = Visibility.Visible;
				return;
			}
			this.mRecordCombo.Visibility = Visibility.Hidden;
			this.mNoCombosGridBorder.Visibility = Visibility.Visible;
			this.mCancelComboInfoGrid.Visibility = Visibility.Hidden;
		}

		private void mCancelBtn_Click(object sender, RoutedEventArgs e)
		{
			// Here the Stop button's visibility is what marks a recording as in progress.
			if (this.mStopRecordingBtn.IsVisible)
			{
				CustomMessageWindow customMessageWindow = new CustomMessageWindow
				{
					ImageName = "macro_icon"
				};
				BrilaLixUIBinding.Bind(customMessageWindow.TitleTextBlock, "STRING_DISCARD_COMBO_HEADER", string.Empty);
				BrilaLixUIBinding.Bind(customMessageWindow.BodyTextBlock, "STRING_DISCARD_COMBO_BODY", string.Empty);
				customMessageWindow.AddButton(ButtonColors.Red, "STRING_DISCARD", new EventHandler(this.DiscardRecording), null, false, null);
				customMessageWindow.AddButton(ButtonColors.White, "STRING_CANCEL", null, null, false, null);
				customMessageWindow.Owner = BrilaLixUIUtils.LastActivatedWindow;
				BrilaLixUIUtils.LastActivatedWindow.ShowDimOverlay(null);
				customMessageWindow.ShowDialog();
				BrilaLixUIUtils.LastActivatedWindow.HideDimOverlay();
				return;
			}
			// No recording is running, so the list is rebuilt and the record controls and sidebar
			// are restored.
			this.AddGridComponents();
			this.mRecordingBtn.Visibility = Visibility.Visible;
			this.mStopRecordingBtn.Visibility = Visibility.Hidden;
			this.mRecordCombo.Visibility = Visibility.Hidden;
			this.EnablePrimitivesGrid();
		}

		/// <summary>
		/// Runs only when the user confirms Discard in the dialog; nothing is saved, and the
		/// frontend is told to stop recording.
		/// </summary>
		private void DiscardRecording(object sender, EventArgs e)
		{
			this.mRecordingBtn.Visibility = Visibility.Visible;
			this.mStopRecordingBtn.Visibility = Visibility.Hidden;
			this.EnablePrimitivesGrid();
			BrilaLixUIUtils.LastActivatedWindow.mFrontendHandler.SendFrontendRequestAsync("stopRecordingCombo", null);
		}

		/// <summary>
		/// Undoes what mRecordingBtn_Click disables: it shows the canvas, re-enables the sidebar
		/// controls and clears the recording flag.
		/// </summary>
		private void EnablePrimitivesGrid()
		{
			KMManager.CanvasWindow.Show();
			KMManager.CanvasWindow.SidebarWindow.mButtonsGrid.IsEnabled = true;
			KMManager.CanvasWindow.SidebarWindow.mPrimitivesPanel.IsEnabled = true;
			KMManager.CanvasWindow.SidebarWindow.mCloseSideBarWindow.IsEnabled = true;
			KMManager.CanvasWindow.SidebarWindow.mCloseSideBarWindow.Cursor = null;
			KMManager.sIsComboRecordingOn = false;
		}

		private void mRecordingBtn_Click(object sender, RoutedEventArgs e)
		{
			KMManager.CanvasWindow.Hide();
			KMManager.CanvasWindow.SidebarWindow.mButtonsGrid.IsEnabled = false;
			KMManager.CanvasWindow.SidebarWindow.mPrimitivesPanel.IsEnabled = false;
			KMManager.CanvasWindow.SidebarWindow.mCloseSideBarWindow.IsEnabled = false;
			KMManager.CanvasWindow.SidebarWindow.mCloseSideBarWindow.Cursor = Cursors.No;
			KMManager.sIsComboRecordingOn = true;
			// Events from any earlier recording are cleared, so the new combo starts empty.
			KMManager.mComboEvents = string.Empty;
			this.mStopRecordingBtn.Visibility = Visibility.Visible;
			this.mRecordingBtn.Visibility = Visibility.Hidden;
			// The UI state is switched before the asynchronous start request is sent.
			BrilaLixUIUtils.LastActivatedWindow.mFrontendHandler.SendFrontendRequestAsync("startRecordingCombo", null);
			BrilaLixUIUtils.LastActivatedWindow.Focus();
			BrilaLixUIUtils.LastActivatedWindow.mFrontendHandler.ShowGLWindow();
		}

		private void mStopRecordingBtn_Click(object sender, RoutedEventArgs e)
		{
			// Does the same re-enabling as EnablePrimitivesGrid, but the stop request goes out
			// first and the save dialog follows.
			BrilaLixUIUtils.LastActivatedWindow.mFrontendHandler.SendFrontendRequestAsync("stopRecordingCombo", null);
			KMManager.CanvasWindow.SidebarWindow.mButtonsGrid.IsEnabled = true;
			KMManager.CanvasWindow.SidebarWindow.mPrimitivesPanel.IsEnabled = true;
			KMManager.CanvasWindow.SidebarWindow.mCloseSideBarWindow.IsEnabled = true;
			KMManager.CanvasWindow.SidebarWindow.mCloseSideBarWindow.Cursor = null;
			KMManager.CanvasWindow.Show();
			KMManager.sIsComboRecordingOn = false;

            SaveComboWindow saveComboWindow = new SaveComboWindow();
            ContainerWindow containerWindow = new ContainerWindow(BrilaLixUIUtils.LastActivatedWindow, saveComboWindow, 480.0, 315.0, true, false)
            {
                Owner = KMManager.CanvasWindow,
                Width = 580
            };

			this.mStopRecordingBtn.Visibility = Visibility.Hidden;
			this.mRecordingBtn.Visibility = Visibility.Visible;
			// Blocks until the save dialog closes; the static flags read below are then reset so
			// they do not carry into the next recording.
			containerWindow.ShowDialog();
			if (KMManager.sIsSaveComboClicked)
			{
				this.mRecordCombo.Visibility = Visibility.Hidden;
				KMManager.sIsSaveComboClicked = false;
			}
			// On cancel, the record panel stays visible and the empty-state border is hidden.
			if (KMManager.sIsCancelComboClicked)
			{
				this.mRecordCombo.Visibility = Visibility.Visible;
				this.mNoCombosGridBorder.Visibility = Visibility.Hidden;
				KMManager.sIsCancelComboClicked = false;
			}
		}
	}
}
