/*
 * Builds two button rows that drive the window's TranslucentControlsHandler: BottomBar for normal
 * mode, and FullScreenTopBar, which starts collapsed, for full screen. Both use the static
 * AddButton and AddSliderButton helpers. Each button is therefore a 32-pixel picture that runs its
 * action when the left mouse button is released over it. The handler is read from the window
 * during construction, so it must exist before either bar is built.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BrilaLix.Common;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// The bottom bar's buttons, each calling the TranslucentControlsHandler method it stands
    /// for: key-map editor, key mapping on/off, on-screen controls on/off and their transparency.
    /// The portrait buttons do the same as the landscape ones.
    /// </summary>
    public class BottomBar : StackPanel
    {
        public CustomPictureBox mKeyMapButton;
        public CustomPictureBox mKeyMapSwitchLandscape;
        public CustomPictureBox mKeyMapSwitchPortrait;
        public CustomPictureBox mTranslucentControlsButtonLandscape;
        public CustomPictureBox mTranslucentControlsButtonPortrait;
        public CustomPictureBox mTranslucentControlsSliderButton;

        public BottomBar(MainWindow window)
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;
            TranslucentControlsHandler handler = window.TranslucentControlHandler;
            // Wrapped in a delegate, unlike the method groups passed below.
            mKeyMapButton = AddButton(this, "keymap", delegate { handler.KeyMapButtonHandler(); });
            mKeyMapSwitchLandscape = AddButton(this, "keymapswitch", handler.SwitchKeyMapButtonHandler);
            mKeyMapSwitchPortrait = AddButton(this, "keymapswitch", handler.SwitchKeyMapButtonHandler);
            // Each button gets its own image, read from the setting when the button is made.
            mTranslucentControlsButtonLandscape = AddButton(this, TranslucentControlsImage(), handler.ToggleTranslucentControls);
            mTranslucentControlsButtonPortrait = AddButton(this, TranslucentControlsImage(), handler.ToggleTranslucentControls);
            mTranslucentControlsSliderButton = AddSliderButton(this, handler);
            // The portrait twins start collapsed, so only the landscape buttons show at first.
            mKeyMapSwitchPortrait.Visibility = Visibility.Collapsed;
            mTranslucentControlsButtonPortrait.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Chooses the on or off image from the saved enabled setting at the moment of the call;
        /// images made earlier keep what they got.
        /// </summary>
        internal static string TranslucentControlsImage()
        {
            return RegistryManager.Instance.TranslucentControlsEnabled ? "translucent_controls" : "translucent_controls_off";
        }

        internal static CustomPictureBox AddButton(Panel bar, string imageName, System.Action click)
        {
            CustomPictureBox button = new CustomPictureBox { ImageName = imageName, Width = 32, Height = 32, Margin = new Thickness(4) };
            // The click action runs on left-button release, not on press.
            button.MouseLeftButtonUp += delegate { click(); };
            bar.Children.Add(button);
            return button;
        }

        /// <summary>
        /// A button opening a slider of the on-screen controls' transparency.
        /// </summary>
        internal static CustomPictureBox AddSliderButton(Panel bar, TranslucentControlsHandler handler)
        {
            // Ranges from 0 to 1 and starts at the saved transparency; every value change, each
            // step of a drag included, goes straight to the handler.
            Slider slider = new Slider { Minimum = 0, Maximum = 1, Width = 160, Value = RegistryManager.Instance.TranslucentControlsTransparency };
            slider.ValueChanged += (sender, e) => handler.SliderValueChanged(e.NewValue);
            // StaysOpen false closes the popup when the user clicks elsewhere.
            Popup popup = new Popup { Child = slider, StaysOpen = false };
            CustomPictureBox button = AddButton(bar, TranslucentControlsImage(), delegate { popup.IsOpen = true; });
            // Anchors the popup at its button, so it opens next to the button that opened it.
            popup.PlacementTarget = button;
            bar.Children.Add(popup);
            return button;
        }
    }

    /// <summary>
    /// The bar shown at the top in full screen, with the same switches as the bottom bar.
    /// </summary>
    public class FullScreenTopBar : StackPanel
    {
        public CustomPictureBox mKeyMapSwitchFullScreen;
        public CustomPictureBox mTranslucentControlsButton;
        public CustomPictureBox mTranslucentControlsSliderButton;

        public FullScreenTopBar(MainWindow window)
        {
            Orientation = Orientation.Horizontal;
            // Collapsed until full screen is entered.
            Visibility = Visibility.Collapsed;
            TranslucentControlsHandler handler = window.TranslucentControlHandler;
            // The same handler methods as BottomBar, so a switch here acts exactly like its twin
            // below.
            mKeyMapSwitchFullScreen = BottomBar.AddButton(this, "keymapswitch", handler.SwitchKeyMapButtonHandler);
            mTranslucentControlsButton = BottomBar.AddButton(this, BottomBar.TranslucentControlsImage(), handler.ToggleTranslucentControls);
            mTranslucentControlsSliderButton = BottomBar.AddSliderButton(this, handler);
        }
    }
}
