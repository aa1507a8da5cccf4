/*
 * Builds a settings panel where the user picks a guest resolution (four presets, a custom width
 * and height, or a default that follows the host window size) and a DPI of 160 or 240, then saves
 * them and restarts the instance. Init reads the stored guest size and boot parameters once to
 * mark the starting choices. The click handlers then keep a current and previous button per group
 * so that only one image shows as selected. Restart reads those current buttons to write the new
 * values back to the parent window's registry before closing the panel and restarting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using BrilaLix.Common;
using BrilaLix.BrilaLixUI;

namespace BrilaLix.renviNo.BrilaLixUI
{
    public partial class ResolutionSetting : UserControl
    {
        /// <summary>
        /// Gives access to the stored guest size, boot parameters, utilities and instance name. It
        /// must be set before Init runs.
        /// </summary>
        MainWindow ParentWindow = null;
        /// <summary>
        /// Current and previous point to the same button after every click. The previous one is
        /// only kept so its image can be cleared when another button is picked.
        /// </summary>
        CustomRadioButton currentResolution;
        CustomRadioButton previousResolution;
        /// <summary>
        /// Stands in for the default choice so it can be compared by reference. It is never added
        /// to the layout in this class, so the visible DefaultResRadioBtn image is updated
        /// separately.
        /// </summary>
        CustomRadioButton defaultResolution;

        /// <summary>
        /// Tracks the DPI group the same way the resolution pair does.
        /// </summary>
        CustomRadioButton currentDpi;
        CustomRadioButton previousDpi;

        /// <summary>
        /// InitializeComponent must come before Init because Init writes to the named controls.
        /// </summary>
        public ResolutionSetting(MainWindow window)
        {
            ParentWindow = window;
            InitializeComponent();
            // Created before Init because Init may store it as the starting selection, and later
            // handlers compare against this exact instance.
            defaultResolution = new CustomRadioButton();
            Init();
            this.DataContext = LocaleStrings.DictLocalizedString;
        }

        private void Init()
        {
            Res1280x720.RadioText.Text = "1280 x 720";
            Res1600x900.RadioText.Text = "1600 x 900";
            Res1920x1080.RadioText.Text = "1920 x 1080";
            Res2560x1440.RadioText.Text = "2560 x 1440";

            Dpi160.RadioText.Text = "160";
            Dpi240.RadioText.Text = "240";
            
            CustomResolution.RadioText.Text = LocaleStrings.GetLocalizedString("CUSTOMIZE_TEXT", false);

            int guestWidth = ParentWindow.EngineInstanceRegistry.GuestWidth;
            int guestHeight = ParentWindow.EngineInstanceRegistry.GuestHeight;
            CustomResX.Text = guestWidth.ToString();
            CustomResY.Text = guestHeight.ToString();
            // Built in the same "W x H" form as the preset labels, so the switch below can match
            // it by plain string comparison.
            string currentRes = guestWidth.ToString() + " x " + guestHeight.ToString();

            int width;
            int height;
            WpfUtils.GetWindowWidthAndHeight(out width, out height);
            string systemRes = width + " x " + height;

            // The default choice wins when the stored size equals what GetWindowWidthAndHeight
            // reports, even if it also equals a preset. For example, a stored 1920 x 1080 with a
            // matching window marks Default, not 1920 x 1080.
            if (currentRes == systemRes)
            {
                DefaultResRadioBtn.ImageName = "radio_selected";
                previousResolution = defaultResolution;
            }
            else
            {
                DefaultResRadioBtn.ImageName = "radio_unselected";
                switch (currentRes)
                {
                    case "1280 x 720":
                        Res1280x720.RadioBtn.ImageName = "radio_selected";
                        previousResolution = Res1280x720;
                        break;
                    case "1600 x 900":
                        Res1600x900.RadioBtn.ImageName = "radio_selected";
                        previousResolution = Res1600x900;
                        break;
                    case "1920 x 1080":
                        Res1920x1080.RadioBtn.ImageName = "radio_selected";
                        previousResolution = Res1920x1080;
                        break;
                    case "2560 x 1440":
                        Res2560x1440.RadioBtn.ImageName = "radio_selected";
                        previousResolution = Res2560x1440;
                        break;
                    // Any stored size that isn't a preset, such as 1366 x 768, selects Custom and
                    // unlocks its boxes. The boxes already hold that size from above.
                    default:
                        CustomResolution.RadioBtn.ImageName = "radio_selected";
                        previousResolution = CustomResolution;
                        CustomResX.IsEnabled = true;
                        CustomResY.IsEnabled = true;
                        break;
                }
            }

            currentResolution = previousResolution;

            var dpi = BrilaLixUIUtils.GetDpiFromBootParameters(ParentWindow.EngineInstanceRegistry.BootParameters);
            
            // A missing DPI selects 240, and so does any value other than "160".
            if (!string.IsNullOrEmpty(dpi))
            {
                if (dpi == "160")
                {
                    Dpi160.RadioBtn.ImageName = "radio_selected";
                    previousDpi = Dpi160;
                }
                else
                {
                    Dpi240.RadioBtn.ImageName = "radio_selected";
                    previousDpi = Dpi240;
                }
            }
            else
            {
                Dpi240.RadioBtn.ImageName = "radio_selected";
                previousDpi = Dpi240;
            }

            currentDpi = previousDpi;
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrilaLixUIUtils.CloseContainerWindow(this);
        }

        private void ResolutionRadioBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            currentResolution = sender as CustomRadioButton;
            currentResolution.RadioBtn.ImageName = "radio_selected";

            if (currentResolution != previousResolution)
            {
                previousResolution.RadioBtn.ImageName = "radio_unselected";
            }
            if (previousResolution == defaultResolution && currentResolution != defaultResolution)
            {
                DefaultResRadioBtn.ImageName = "radio_unselected";
            }
            previousResolution = currentResolution;

            if (currentResolution == CustomResolution)
            {
                CustomResX.IsEnabled = true;
                CustomResY.IsEnabled = true;
            }
            else
            {
                CustomResX.IsEnabled = false;
                CustomResY.IsEnabled = false;
            }
        }

        /// <summary>
        /// The four Restart mouse handlers swap one brush on both borders for hover, leave, press
        /// and release.
        /// </summary>
        private void RestartGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            RestartOuterBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#32A9FF"));
            RestartInnerBorder.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#32A9FF"));
        }

        private void RestartGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            RestartOuterBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#008BEF"));
            RestartInnerBorder.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#008BEF"));
        }

        private void RestartGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            RestartOuterBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#0878CF"));
            RestartInnerBorder.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#0878CF"));
        }

        private void RestartGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RestartOuterBorder.BorderBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#32A9FF"));
            RestartInnerBorder.Background = (SolidColorBrush)(new BrushConverter().ConvertFrom("#32A9FF"));

            int width;
            int height;

            // Default resolves to the host window size at the moment Restart is pressed, not the
            // size seen when the panel opened.
            if (currentResolution == defaultResolution)
            {
                WpfUtils.GetWindowWidthAndHeight(out width, out height);
            }
            else if (currentResolution == CustomResolution)
            {
                // An empty or non-whole custom size applies nothing.
                if (!int.TryParse(CustomResX.Text, out width) || !int.TryParse(CustomResY.Text, out height))
                    return;
            }
            else
            {
                // Preset labels are parsed back into numbers. "1280 x 720" splits on 'x' into
                // "1280 " and " 720", and Convert.ToInt32 accepts the surrounding spaces.
                string currSelectedResolution = currentResolution.RadioText.Text;
                string[] arrPossibleResolution = currSelectedResolution.Split('x');
                width = Convert.ToInt32(arrPossibleResolution[0]);
                height = Convert.ToInt32(arrPossibleResolution[1]);
            }

            // The size and DPI are written before the restart is requested.
            ParentWindow.EngineInstanceRegistry.GuestWidth = width;
            ParentWindow.EngineInstanceRegistry.GuestHeight = height;

            int dpi = 240;
            if (currentDpi == Dpi160)
            {
                dpi = 160;
            }

            string strBootParameters = ParentWindow.EngineInstanceRegistry.BootParameters;
            ParentWindow.mUtils.SetDPIFromBootParameters(strBootParameters, dpi.ToString());

            // The panel closes first, then the instance named by mVmName is restarted.
            BrilaLixUIUtils.CloseContainerWindow(this);
            BrilaLixUIUtils.RestartInstance(ParentWindow.mVmName);
        }

        private void CheckNumeric_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Lets through only digits, '.' and '-'. An empty string also passes, since nothing in it
        /// matches the pattern.
        /// </summary>
        private bool IsTextAllowed(string text)
        {
            Regex reg = new Regex("[^0-9.-]+"); 
            return !reg.IsMatch(text);
        }

        /// <summary>
        /// A paste with no string data is always cancelled, and a string paste is cancelled if any
        /// character falls outside the allowed set.
        /// </summary>
        private void CheckNumeric_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void DefaultResMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DefaultResRadioBtn.ImageName = "radio_selected";
            ResolutionRadioBtn_MouseLeftButtonUp(defaultResolution, null);
        }

        private void DpiRadioBtn_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            currentDpi = sender as CustomRadioButton;
            currentDpi.RadioBtn.ImageName = "radio_selected";

            if (currentDpi != previousDpi)
            {
                previousDpi.RadioBtn.ImageName = "radio_unselected";
            }
            previousDpi = currentDpi;
        }

        /// <summary>
        /// Rounds the width down to a multiple of 16 and derives a 16:9 height. For example, 1000
        /// becomes 62 × 16 = 992, and the height becomes 62 × 9 = 558. Text that isn't a whole
        /// number is left as is.
        /// </summary>
        private void CustomResX_LostFocus(object sender, RoutedEventArgs e)
        {
            int width;
            if (!int.TryParse(CustomResX.Text, out width))
                return;
            width = (width / 16) * 16;
            CustomResX.Text = width.ToString();
            CustomResY.Text = ((width / 16) * 9).ToString();
        }

        /// <summary>
        /// Rounds the height down to a multiple of 9 and derives a 16:9 width. For example, 700
        /// becomes 77 × 9 = 693, and the width becomes 77 × 16 = 1232.
        /// </summary>
        private void CustomResY_LostFocus(object sender, RoutedEventArgs e)
        {
            int height;
            if (!int.TryParse(CustomResY.Text, out height))
                return;
            height = (height / 9) * 9;
            CustomResY.Text = height.ToString();
            CustomResX.Text = ((height / 9) * 16).ToString();
        }
    }
}
