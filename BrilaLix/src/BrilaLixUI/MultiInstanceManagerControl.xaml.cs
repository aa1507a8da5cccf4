namespace BrilaLix.BrilaLixUI
{
    using BrilaLix.Common;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for MultiInstanceManagerControl.xaml
    /// </summary>
    public partial class MultiInstanceManagerControl : UserControl
    {
        public MainWindow ParentWindow { get; private set; }

        EventHandler CreateInstanceConfirmationClicked;

        Dictionary<string, MultiInstanceInstanceControl> dictInstanceControls = new Dictionary<string, MultiInstanceInstanceControl>();

        public MultiInstanceInstanceControl ChildWhoPopupOpened;

        internal StackPanel mContentPanel;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiInstanceManagerControl"/> class.
        /// </summary>
        public MultiInstanceManagerControl()
        {
            InitializeComponent();
            BrilaLixUIBinding.Bind(mInstancesHeaderLabel, "STRING_INSTANCE_MANAGER", "");
            BrilaLixUIBinding.Bind(mNewInstanceButton, "STRING_NEW_INSTANCE");
            BrilaLixUIBinding.Bind(mRAMRequiredText, "STRING_USE_2GB", "");
            mContentPanel = mScrollViewer.Content as StackPanel;
            MouseUp += new MouseButtonEventHandler(MultiInstanceManagerControl_MouseUp);
            CreateInstanceConfirmationClicked += MultiInstanceManager_CreateInstanceEventHandler;
        }

        private void MultiInstanceManager_CreateInstanceEventHandler(object sender, EventArgs e)
        {
            ParentWindow.mWelcomeTab.mHomeApp.mMultiInstanceManagerPopup.IsOpen = true;
            AddNewInstanceControl(ParentWindow, String.Empty);
        }

        private void MultiInstanceManagerControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere in the panel closes the one tracked child popup. Clearing the field
            // makes later clicks do nothing.
            if (ChildWhoPopupOpened != null)
            {
                ChildWhoPopupOpened.mPopup.IsOpen = false;
                ChildWhoPopupOpened = null;
            }
        }

        /// <summary>
        /// Handles the Click event of the CustomButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CustomButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Info("Clicked new button MultiInsanceManager");
            CreateNewInstance(ParentWindow, String.Empty);
        }

        /// <summary>
        /// Creates the new instance.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        private void CreateNewInstance(MainWindow parentWindow, string vmName)
        {
            // When memory is low, nothing is added here. An entry is added only if the dialog's
            // create button raises CreateInstanceConfirmationClicked, and that handler always uses
            // an empty name, not vmName. The don't-create button has no handler.
            if (!ParentWindow.Utils.IsSufficientRAMAvailable())
            {
                CustomMessageWindow customMessageWindow = new CustomMessageWindow();
                customMessageWindow.AddButton(ButtonColors.Red, "STRING_CREATE_INSTANCE", CreateInstanceConfirmationClicked);
                customMessageWindow.AddButton(ButtonColors.White, "STRING_DONT_CREATE", null);
                BrilaLixUIBinding.Bind(customMessageWindow.BodyTextBlock, "STRING_NOT_ENOUGH_RAM", "");
                ParentWindow.ShowDimOverlay(null);
                customMessageWindow.Owner = ParentWindow.mDimOverlay;
                // ShowDialog blocks until the dialog closes, so the overlay is hidden only
                // afterwards.
                customMessageWindow.ShowDialog();
                ParentWindow.HideDimOverlay();
                return;
            }

            AddNewInstanceControl(parentWindow, vmName);
        }

        internal void AddNewInstanceControl(MainWindow parentWindow, string vmName)
        {
            // ParentWindow is assigned only here. CreateNewInstance, ClosePopup and the
            // confirmation handler all read it.
            ParentWindow = parentWindow;
            // Names are the dictionary keys, so adding a name that is already listed disposes and
            // replaces the old entry. Without this, dictInstanceControls.Add below would throw on
            // the duplicate key. The new button always passes an empty name, so each new add
            // replaces the previous unnamed entry.
            if (dictInstanceControls.ContainsKey(vmName))
            {
                RemoveInstanceControl(vmName);
            }
            MultiInstanceInstanceControl multiInstanceInstanceControl = new MultiInstanceInstanceControl(ParentWindow, vmName);
            multiInstanceInstanceControl.mMultiInstanceManagerControl = this;
            mContentPanel.Children.Add(multiInstanceInstanceControl);
            // Entries are appended to the end, so the view scrolls there to show the new one.
            mScrollViewer.ScrollToBottom();
            dictInstanceControls.Add(vmName, multiInstanceInstanceControl);
        }

        /// <summary>
        /// Handles the MouseLeftButtonUp event of the CloseButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void CloseButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrilaLixUIUtils.CloseContainerWindow(this);
        }

        internal void ClosePopup()
        {
            ParentWindow.mWelcomeTab.mHomeApp.mMultiInstanceManagerPopup.IsOpen = false;
        }

        internal void RemoveInstanceControl(string vmName)
        {
            if (dictInstanceControls.ContainsKey(vmName))
            {
                dictInstanceControls[vmName].Dispose();
                // dictInstanceControls[vmName] is read again here, so the key is removed from the
                // dictionary last.
                mContentPanel.Children.Remove(dictInstanceControls[vmName]);
                dictInstanceControls.Remove(vmName);
            }
        }

        private void mNewInstanceButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hidden rather than Collapsed keeps the hint's space in the layout, so the button
            // does not shift while hovering.
            mRAMRequiredViewbox.Visibility = System.Windows.Visibility.Visible;
        }

        private void mNewInstanceButton_MouseLeave(object sender, MouseEventArgs e)
        {
            mRAMRequiredViewbox.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
