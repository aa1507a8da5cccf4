/*
 * Drives one row of a WPF multi-instance manager list, which is either an existing virtual machine
 * instance or a form for creating a new one. Setting VmName picks the mode: an empty name shows
 * the create form, and any other name shows the status row with start, stop and a settings popup
 * (restart, delete, desktop shortcut, rename). Every status change goes through UpdateState, which
 * runs on the UI thread through the Dispatcher, so the background threads started by stop, restart
 * and boot can report back. Starting an instance registers BootedEvent with BrilaLixUIUtils before
 * the run thread starts, and the boot callback then moves the row to Running.
 */
using BrilaLix.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrilaLix.BrilaLixUI
{
	/// <summary>
	/// Interaction logic for MultiInstanceInstanceControl.xaml
	/// </summary>
	public partial class MultiInstanceInstanceControl : UserControl
	{
		/// <summary>
		/// Created on first use from ParentWindow, so it must not be read before the public
		/// constructor has assigned ParentWindow.
		/// </summary>
		internal MultiInstanceManager MultiInstanceManager
		{
			get
			{
				if (mMultiInstanceManager == null)
				{
					mMultiInstanceManager = new MultiInstanceManager(ParentWindow);
				}
				return mMultiInstanceManager;
			}
		}

        private MultiInstanceManager mMultiInstanceManager;

		public MainWindow ParentWindow { get; private set; }

        /// <summary>
        /// Holds this row's boot handler from the constructor until Dispose; its current delegate
        /// is what start hands to BrilaLixUIUtils.
        /// </summary>
        private event EventHandler BootedEvent;

		private string mVmName = string.Empty;

		public bool IsNewInstanceControl
		{
			get
			{
				return mIsNewInstanceControl;
			}
            set
            {
                mIsNewInstanceControl = value;
                // Create mode shows the naming and new-instance panels and prefills a name from
                // the next free id. If no id is free, that id is -1.
                if (mIsNewInstanceControl)
                {
                    mAppNameTextBox.Text = LocaleStrings.GetLocalizedString("STRING_INSTANCE", false) + " " + GetVmIdToCreate();
                    mDetailsPanel.Visibility = Visibility.Hidden;
                    mStatusPanel.Visibility = Visibility.Hidden;

                    // The clone option stays only when the parent window's VM is "Android". Count
                    // > 1 means both items are still present, so the removal happens at most once.
                    if (!ParentWindow.mVmName.Equals("Android") &&
                        mNewInstanceTypeSelector.Items.Count > 1)
                    {
                        mNewInstanceTypeSelector.Items.Remove(mCloneInstanceDropDownItem);
                    }
                    mNewInstancePanel.Visibility = Visibility.Visible;
                    mNamingPanel.Visibility = Visibility.Visible;
                    // Turns the IME on in native conversion mode for the name box, so the typed
                    // name need not be plain ASCII.
                    InputMethod.SetIsInputMethodEnabled(mAppNameTextBox, true);
                    InputMethod.SetPreferredImeConversionMode(mAppNameTextBox, ImeConversionModeValues.Native);
                    InputMethod.SetPreferredImeState(mAppNameTextBox, InputMethodState.On);
                }
                else
                {
                    // Existing mode moves the naming panel to row 0 and relabels the button Save.
                    // The panel stays hidden until the name label is clicked, and that click
                    // starts the rename flow.
                    Grid.SetRow(mNamingPanel, 0);
                    mCreateButton.Bind("STRING_SAVE");
                    mDetailsPanel.Visibility = Visibility.Visible;
                    mStatusPanel.Visibility = Visibility.Visible;
                    mNewInstancePanel.Visibility = Visibility.Hidden;
                    mNamingPanel.Visibility = Visibility.Hidden;
                }
            }
		}

		/// <summary>
		/// Returns the smallest id from 1 up whose digits appear in no name in VmList. A match is
		/// by substring, so "Android_2" marks 2 as taken. With {"Android", "Android_1",
		/// "Android_2"} it returns 3. Once the search passes max, it logs and returns -1.
		/// </summary>
		private static int GetVmIdToCreate()
		{
			int vmId = 1;
			int max = 10;
			// The registry list is copied once, so every id in the loop is checked against the
			// same snapshot.
			List<string> vmList = RegistryManager.Instance.VmList.ToList();
			while (vmId <= max)
			{
				string s = vmList.FirstOrDefault(delegate (string vm)
				{
					// With the single name "Android_12", ids 1 and 2 both match and the result is
					// 3.
					return vm.Contains(vmId.ToString());
				});
				if (s == null)
				{
					break;
				}
				vmId++;
			}
			// vmId only exceeds max when all of 1 to 10 matched, leaving vmId at 11.
			if (vmId > max)
            {
                Logger.Error("Cannot create more than {0} vmInstances", max);
                return -1;
			}
			return vmId;
		}

        /// <summary>
        /// Written only inside UpdateState on the UI thread. The VmName setter reads it to choose
        /// the initial state.
        /// </summary>
        internal BrilaLix.Common.ApplicationState mCurrentState;

        private bool mIsNewInstanceControl;

        private ComboBoxItem mCloneInstanceDropDownItem;

        /// <summary>
        /// Whether this item is selected decides a fresh instance (true) or a clone of the same
        /// account (false) at creation.
        /// </summary>
        private ComboBoxItem mNewInstanceDropDownItem;

        internal MultiInstanceManagerControl mMultiInstanceManagerControl;

        /// <summary>
        /// Builds the XAML tree, binds the localized captions, subscribes the boot handler and adds
        /// both dropdown items. The fresh-instance item is selected by default.
        /// </summary>
        private MultiInstanceInstanceControl()
        {
            InitializeComponent();
            mStopButton.Bind("STRING_STOP");
            mStartButton.Bind("STRING_START");
            mCreateButton.Bind("STRING_CREATE");
            mNameLabel.Bind("NAME");
            mCreateDeskTopShortcutLabel.Bind("STRING_CREATE_DESKTOP_SHORTCUT");
            mRestartInstanceLabel.Bind("STRING_RESTART_INSTANCE");
            mDeleteInstanceLabel.Bind("STRING_DELETE_INSTANCE");
            // Subscribing here makes BootedEvent non-null when start passes it on.
            BootedEvent += MultiInstanceInstanceControl_BootedEvent;
            mNewInstanceDropDownItem = new ComboBoxItem();
            mNewInstanceDropDownItem.Bind("STRING_NEW_FRESH_INSTANCE");
            mNewInstanceTypeSelector.Items.Add(mNewInstanceDropDownItem);
            mNewInstanceTypeSelector.SelectedItem = mNewInstanceDropDownItem;
            mCloneInstanceDropDownItem = new ComboBoxItem();
            mCloneInstanceDropDownItem.Bind("STRING_CLONE_SAME_ACCOUNT");
            mNewInstanceTypeSelector.Items.Add(mCloneInstanceDropDownItem);
        }

        void MultiInstanceInstanceControl_BootedEvent(object sender, EventArgs e)
        {
            // UpdateState marshals onto the UI thread, so this handler works from whichever thread
            // raises the event.
            UpdateState(ApplicationState.Running);
        }

        public MultiInstanceInstanceControl(MainWindow parentWin, string vmName) : this()
        {
            // ParentWindow must be assigned before VmName, because the VmName setter enters
            // IsNewInstanceControl, which reads ParentWindow.mVmName.
            ParentWindow = parentWin;
            VmName = vmName;
        }

        internal void Dispose()
        {
            // Only the boot handler is unhooked. BootedEvent is empty afterwards.
            UnWireEvents();
        }

        void UnWireEvents()
        {
            BootedEvent -= MultiInstanceInstanceControl_BootedEvent;
        }
		public string VmName
		{
			get
			{
				return mVmName;
			}
			set
			{
				mVmName = value;
				// A null or empty name switches the row to create mode and skips every status
				// update.
				if (string.IsNullOrEmpty(mVmName))
				{
					IsNewInstanceControl = true;
					return;
				}
				IsNewInstanceControl = false;
				mInstanceNameLabel.Text = Utils.GetDisplayName(mVmName);
				// The deleting check comes first, so a VM whose deletion is still in progress
				// shows Deleting whether or not its window is open.
				if (MultiInstanceManager.sDeletingVmInstance.Contains(mVmName))
				{
					UpdateState(ApplicationState.Deleting);
					return;
				}
                // A new row starts as Starting, so an instance whose window is open shows Running;
                // every other row shows Stopped.
                if (BrilaLixUIUtils.DictWindows.ContainsKey(mVmName) && mCurrentState == ApplicationState.Starting)
				{
					UpdateState(ApplicationState.Running);
					return;
				}
				UpdateState(ApplicationState.Stopped);
			}
		}

		internal void UpdateState(BrilaLix.Common.ApplicationState state)
		{
            // Invoke is synchronous, so a calling background thread waits until the UI thread has
            // applied the state. A state not listed below, such as Starting, is only recorded and
            // changes nothing on screen.
            this.Dispatcher.Invoke(new Action(() =>
            {
                mCurrentState = state;
                if (state == ApplicationState.Booting)
                {
                    mStatusLabel.Bind("STRING_BOOTING_DOTED");
                    mStopButton.Visibility = Visibility.Visible;
                    mStartButton.Visibility = Visibility.Hidden;
                    return;
                }
                if (state == ApplicationState.Running)
                {
                    mStatusLabel.Bind("STRING_RUNNING_DOTED");
                    mStopButton.Visibility = Visibility.Visible;
                    mStartButton.Visibility = Visibility.Hidden;
                    return;
                }
                if (state == ApplicationState.Stopped)
                {
                    // Stopped shows the last boot date stored in the registry entry for this VM.
                    mStatusLabel.Text = LocaleStrings.GetLocalizedString("STRING_LASTBOOTEDON", false) + " " + RegistryManager.Instance.Guest[mVmName].LastBootDate;
                    mStopButton.Visibility = Visibility.Hidden;
                    mStartButton.Visibility = Visibility.Visible;
                    return;
                }
                if (state == ApplicationState.Closing)
                {
                    mStatusLabel.Bind("STRING_CLOSING_DOTED");
                    mStopButton.Visibility = Visibility.Visible;
                    mStartButton.Visibility = Visibility.Hidden;
                    return;
                }
                if (state == ApplicationState.Deleting)
                {
                    mStatusLabel.Bind("STRING_DELETING_DOTED");
                    // Deleting also hides the settings button, so the row offers no further
                    // actions.
                    mSettingsButton.Visibility = Visibility.Hidden;
                    mStopButton.Visibility = Visibility.Hidden;
                    mStartButton.Visibility = Visibility.Hidden;
                }
                return;
            }));
        }

		/// <summary>
		/// occurs when close icon is clicked
		/// </summary>
		private void CloseNewInstanceControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Removes this row by its name. For the create form that name is empty.
			mMultiInstanceManagerControl.RemoveInstanceControl(VmName);
		}

		/// <summary>
		/// create instance button
		/// </summary>
		private void CreateInstanceButton_Click(object sender, RoutedEventArgs e)
		{
            Logger.Info("Clicked Create instance button");
			// Rename path for an existing row: the new display name is saved to the registry, and
			// the header returns in place of the naming panel.
			if (!IsNewInstanceControl)
			{
                RegistryManager.Instance.Guest[mVmName].DisplayName = mAppNameTextBox.Text;
				mInstanceNameLabel.Text = mAppNameTextBox.Text;
				mHeaderPanel.Visibility = Visibility.Visible;
				mNamingPanel.Visibility = Visibility.Hidden;
				return;
			}
            var msgWindow = new CustomMessageWindow();
			// The performance mode decides whether a warning dialog appears. Fresh versus clone
			// changes only the blue button's caption. Only the blue button calls
			// CreateInstanceButton, and the white one closes the dialog without creating.
			if (mNewInstanceDropDownItem.IsSelected)
			{
				if (ParentWindow.mTopBar.mSnailMode == PerformanceState.Recommendation)
				{
					msgWindow.TitleTextBlock.Bind("STRING_PERF_WARNING");
					msgWindow.BodyTextBlock.Bind("STRING_SPEEDUP_SUGGESTION_INSTANCE");
					msgWindow.AddButton(ButtonColors.Blue, "STRING_CREATE_INSTANCE", delegate (object sender1, EventArgs e1)
					{
						CreateInstanceButton();
					}, null, false, null);
					msgWindow.AddButton(ButtonColors.White, "STRING_DONT_CREATE", null, null, false, null);
					msgWindow.Owner = ParentWindow;
					// ShowDialog is modal, so execution resumes at the row removal below only
					// after the dialog closes.
					msgWindow.ShowDialog();
				}
				else if (ParentWindow.mTopBar.mSnailMode == PerformanceState.Minimal)
				{
					msgWindow.TitleTextBlock.Bind("STRING_PERF_WARNING");
					msgWindow.BodyTextBlock.Bind("STRING_MIN_REQ_NOT_MET");
					msgWindow.AddButton(ButtonColors.Blue, "STRING_CREATE_INSTANCE", delegate (object sender1, EventArgs e1)
					{
						CreateInstanceButton();
					}, null, false, null);
					msgWindow.AddButton(ButtonColors.White, "STRING_DONT_CREATE", null, null, false, null);
					msgWindow.Owner = ParentWindow;
					msgWindow.ShowDialog();
				}
				else
				{
					CreateInstanceButton();
				}
			}
			else if (ParentWindow.mTopBar.mSnailMode == PerformanceState.Recommendation)
			{
				msgWindow.TitleTextBlock.Bind("STRING_PERF_WARNING");
				msgWindow.BodyTextBlock.Bind("STRING_SPEEDUP_SUGGESTION_INSTANCE");
				msgWindow.AddButton(ButtonColors.Blue, "STRING_CLONE_INSTANCE", delegate (object sender1, EventArgs e1)
				{
					CreateInstanceButton();
				}, null, false, null);
				msgWindow.AddButton(ButtonColors.White, "STRING_DONT_CREATE", null, null, false, null);
				msgWindow.Owner = ParentWindow;
                msgWindow.ShowDialog();
			}
			else if (ParentWindow.mTopBar.mSnailMode == PerformanceState.Minimal)
			{
                msgWindow.TitleTextBlock.Bind("STRING_PERF_WARNING");
                msgWindow.BodyTextBlock.Bind("STRING_MIN_REQ_NOT_MET");
                msgWindow.AddButton(ButtonColors.Blue, "STRING_CLONE_INSTANCE", delegate (object sender1, EventArgs e1)
				{
					CreateInstanceButton();
				}, null, false, null);
                msgWindow.AddButton(ButtonColors.White, "STRING_DONT_CREATE", null, null, false, null);
                msgWindow.Owner = ParentWindow;
                msgWindow.ShowDialog();
			}
			else
			{
				CreateInstanceButton();
			}
            // Runs whichever choice was made, so the create row is removed even when creation was
            // declined.
            mMultiInstanceManagerControl.RemoveInstanceControl(VmName);
		}

        private void CreateInstanceButton()
        {
            // Sends the fresh-or-clone flag and the typed name, then closes the window that hosts
            // the manager control.
            MultiInstanceManager.CreateNewInstance(mNewInstanceDropDownItem.IsSelected, mAppNameTextBox.Text);
            BrilaLixUIUtils.CloseContainerWindow(mMultiInstanceManagerControl);
        }

        private void mStopButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Clicked Stop instance button");
            // Closing is shown at once. The force-close runs on a background thread and then sets
            // Stopped, and UpdateState dispatches that back to the UI.
            UpdateState(ApplicationState.Closing);
            if (BrilaLixUIUtils.DictWindows.ContainsKey(mVmName))
            {
                new System.Threading.Thread(delegate ()
                {
                    BrilaLixUIUtils.DictWindows[mVmName].ForceCloseWindow();
                    UpdateState(ApplicationState.Stopped);
                })
                { IsBackground = true }.Start();
                return;
            }
            // With no open window for this VM there is nothing to close, so the row goes straight
            // to Stopped.
            UpdateState(ApplicationState.Stopped);
        }

        /// <summary>
        /// start instance button click
        /// </summary>
        private void mStartButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Clicked Start instance button");
            UpdateState(ApplicationState.Booting);
            // Passes the delegate BootedEvent holds at this moment, so it must still hold the
            // constructor's handler. It is registered before the run thread starts so that an
            // early boot notification still reaches this row.
            BrilaLixUIUtils.AddBootEventHandler(VmName, BootedEvent);
            // A background thread does not keep the process alive if the application exits while
            // the instance is launching.
            new System.Threading.Thread(delegate ()
			{
				BrilaLixUIUtils.RunInstance(mVmName, false);
			})
			{
				IsBackground = true
			}.Start();
		}

		/// <summary>
		/// settings button clcik
		/// </summary>
		private void Settings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Logger.Info("Clicked Settings button from MultinstanceManager menu");
			// Restart is offered only while this VM has an open window in DictWindows.
			if (BrilaLixUIUtils.DictWindows.ContainsKey(VmName))
			{
				mRestartInstanceGrid.Visibility = Visibility.Visible;
			}
			else
			{
				mRestartInstanceGrid.Visibility = Visibility.Hidden;
			}
			// The "Android" instance gets no delete option.
			if ("Android".Equals(VmName))
			{
				mDeleteInstanceGrid.Visibility = Visibility.Hidden;
			}
			else
			{
				mDeleteInstanceGrid.Visibility = Visibility.Visible;
			}
			mPopup.IsOpen = true;
			// Marks the click handled so it does not bubble to parent elements.
			e.Handled = true;
		}

		private void SettingsPopup_Opened(object sender, EventArgs e)
		{
			// ChildWhoPopupOpened is shared through the manager control, so opening one row's
			// popup closes any other row's popup.
			if (mMultiInstanceManagerControl.ChildWhoPopupOpened != null && mMultiInstanceManagerControl.ChildWhoPopupOpened != this)
			{
				mMultiInstanceManagerControl.ChildWhoPopupOpened.mPopup.IsOpen = false;
			}
			mMultiInstanceManagerControl.ChildWhoPopupOpened = this;
			// The settings button stays disabled while the popup is open, and SettingsPopup_Closed
			// enables it again.
			mSettingsButton.IsEnabled = false;
		}

		private void SettingsPopup_Closed(object sender, EventArgs e)
		{
			mSettingsButton.IsEnabled = true;
		}

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Grid).BindColor(Grid.BackgroundProperty, "ContextMenuItemBackgroundHoverColor");
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Grid).Background = Brushes.Transparent;
        }

        private void RestartInstance_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Logger.Info("Clicked Restart Instance Button");
            UpdateState(ApplicationState.Closing);
            new System.Threading.Thread(delegate ()
            {
                // The row shows Closing during the restart and Booting when RestartInstance
                // returns. Both updates reach the UI through the Dispatcher.
                BrilaLixUIUtils.RestartInstance(VmName);
                UpdateState(ApplicationState.Booting);
            })
            {
                IsBackground = true
            }.Start();
        }

        private void DeleteInstance_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Logger.Info("Clicked Delete Instance Button");
            // The row is marked Deleting before the delete call, then the hosting window is
            // closed.
            UpdateState(ApplicationState.Deleting);
            MultiInstanceManager.DeleteInstance(VmName);
            BrilaLixUIUtils.CloseContainerWindow(mMultiInstanceManagerControl);
        }

        private void CreateDesktopShortcut_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Logger.Info("Clicked Create Desktop Shortcut Button");
            try
            {
                // The shortcut launches the entry assembly with "-vmname" and this VM's name as
                // arguments, using the product icon. Any failure is logged and not rethrown.
                ShortcutHelper.CreateDesktopShortcut(MultiInstanceManager.GetShortcutName(mVmName), Strings.ProductIconCompletePath, System.Reflection.Assembly.GetEntryAssembly().Location, "-vmname " + VmName, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Error Creating shortcut" + ex.ToString());
            }
        }

        private void InstanceNameLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Logger.Info("Clicked InstanceName MultiInstanceManager ");
            // Renaming is not offered for "Android". Otherwise the box is prefilled with the
            // current display name, and Save then goes through the rename path in
            // CreateInstanceButton_Click.
            if (!"Android".Equals(mVmName))
            {
                mAppNameTextBox.Text = Utils.GetDisplayName(mVmName);
                mHeaderPanel.Visibility = Visibility.Hidden;
                mNamingPanel.Visibility = Visibility.Visible;
            }
        }
    }
}
