/*
 * Engine settings panel for picking the render mode (DirectX or OpenGL), the vCPU count and the
 * RAM of the engine instance held in the parent window's registry. Construction fills the fields
 * from ParentWindow.EngineInstanceRegistry, derives the allowed CPU and RAM ranges from the host
 * processor count and from physical memory read through WMI, and marks the current render mode.
 * Typed and pasted text is filtered per field. Apply writes the render mode straight into the
 * registry. It then passes only changed, in-range CPU and RAM values as arguments to
 * HD-DataManager.exe, which it starts with relaunch flags before closing the container window.
 */
using BrilaLix.Common;
using BrilaLix.BrilaLixUI;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BrilaLix.renviNo.BrilaLixUI
{
    public partial class EngineSettings : UserControl
    {
        /// <summary>
        /// Radio selection state shared by ToggleRadioButton and Apply; Init points both fields at
        /// the same button so the first toggle can unselect it.
        /// </summary>
        private MainWindow ParentWindow = null;
        private CustomRadioButton currentMode = null;
        private CustomRadioButton previousMode = null;


        /// <summary>
        /// Starting bounds; PopulateRAMRangeText and PopulateCPURangeText overwrite the maxima from
        /// host resources, and the CPU bounds also shape the keystroke and paste patterns.
        /// </summary>
        private int mMinRam = 768;
        private int mMinCpu = 1;
        private int mMaxRam = 4096;
        private int mMaxCpu = 4;

        private int mDefaultCPU = 2;

        public EngineSettings(MainWindow window)
        {
            ParentWindow = window;
            // InitializeComponent must run first because Init writes to the named XAML controls.
            InitializeComponent();
            Init();
            DataContext = LocaleStrings.DictLocalizedString;
        }

        private void Init()
        {
            mDirectXMode.RadioText.Text = LocaleStrings.GetLocalizedString("DIRECTX_TEXT");
            mOpenGLMode.RadioText.Text = LocaleStrings.GetLocalizedString("OPENGL_TEXT");

            // Prefill from the registry; PopulateCPURangeText may later force the CPU text to "1".
            mCpuCoresValue.Text = ParentWindow.EngineInstanceRegistry.VCPUs.ToString();
            mCpuCoresValue.FontSize = 12;
            mMemoryValue.FontSize = 12;

            mMemoryValue.Text = ParentWindow.EngineInstanceRegistry.Memory.ToString();

            // On a single-core host the default of 2 is lowered to 1.
            if (mDefaultCPU > Environment.ProcessorCount)
            {
                mDefaultCPU = Environment.ProcessorCount;
            }

            // Both range methods set mMaxRam and mMaxCpu, which the validation handlers and Apply
            // read afterwards.
            PopulateRAMRangeText();
            PopulateCPURangeText();

            // Any stored mode other than OpenGL is shown as DirectX.
            if (ParentWindow.EngineInstanceRegistry.GlRenderMode == (int)GLRenderMode.OpenGL)
            {
              mOpenGLMode.RadioBtn.ImageName = @"radio_selected";
              currentMode = previousMode = mOpenGLMode;
            }
            else
            {
              mDirectXMode.RadioBtn.ImageName = @"radio_selected";
              currentMode = previousMode = mDirectXMode;
            }
        }

        private void CloseBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrilaLixUIUtils.CloseContainerWindow(this);
        }

        private void CPUValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // With bounds 1 and 4 the pattern is [1-4]+, so a keystroke of "5" is rejected by
            // marking the event handled.
            Regex regex = new Regex(String.Format("[{0}-{1}]+", mMinCpu, mMaxCpu));
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void ApplyBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string datamanagerpath = RegistryManager.Instance.InstallDir;
            string args = "";

            // Render mode 
            if (currentMode == mDirectXMode)
            {
                ParentWindow.EngineInstanceRegistry.GlRenderMode = (int)GLRenderMode.DirectX;
            }
            else
            {
                ParentWindow.EngineInstanceRegistry.GlRenderMode = (int)GLRenderMode.OpenGL;
            }

            // A CPU argument is added only when the text parses, differs from the registry value,
            // lies within range and the engine is not raw. For example, registry 2 and typed 4
            // with a maximum of 4 gives "-setcpu 4 ". The trailing space separates it from the
            // next argument.
            if (mCpuCoresValue.Text != "")
            {
                int cpuValue;
                if (int.TryParse(mCpuCoresValue.Text, out cpuValue)
                    && ParentWindow.EngineInstanceRegistry.VCPUs != cpuValue && !EngineUtils.IsEngineRaw()
                    && cpuValue >= mMinCpu && cpuValue <= mMaxCpu)
                    args = String.Format("-setcpu {0} ", cpuValue);
            }

            // Same rule for RAM: typed 2048 against a stored 1536, within 768-3072, appends
            // "-setram 2048 ".
            if (mMemoryValue.Text != "")
            {
                int memValue;
                if (int.TryParse(mMemoryValue.Text, out memValue)
                    && memValue != ParentWindow.EngineInstanceRegistry.Memory && memValue >= mMinRam && memValue <= mMaxRam)
                    args += String.Format("-setram {0} ", memValue);
            }

            // The relaunch flags and VM name are appended even when neither CPU nor RAM changed.
            args += "-relaunch -s -c -vmName=" + ParentWindow.mVmName;

            ProcessStartInfo start = new ProcessStartInfo
            {
                Arguments = args,
                FileName = Path.Combine(datamanagerpath, "HD-DataManager.exe")
            };

            Process proc = new Process()
            {
                StartInfo = start
            };
            // Dispose frees only this Process object; the started program keeps running, and
            // nothing waits for it.
            proc.Start();
            proc.Dispose();
            e.Handled = true;
            BrilaLixUIUtils.CloseContainerWindow(this);
        }

        private void MemoryValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Only digits may be typed; range limits are enforced at Apply, not here.
            Regex regex = new Regex("[0-9]+");
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void GraphicsMode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ToggleRadioButton(sender);
        }

        private void ToggleRadioButton(Object sender)
        {
            currentMode = sender as CustomRadioButton;
            currentMode.RadioBtn.ImageName = @"radio_selected";
            // Clicking the button that is already selected leaves it selected instead of clearing
            // it.
            if (previousMode != currentMode)
            {
                previousMode.RadioBtn.ImageName = @"radio_unselected";
            }
            previousMode = currentMode;
        }

        private void ApplyBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover, leave and press each repaint both Apply borders with one shared color.
            ApplyBtnOuterBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#32A9FF");
            ApplyBtnInnerBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#32A9FF");
        }

        private void ApplyBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            ApplyBtnOuterBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#008BEF");
            ApplyBtnInnerBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#008BEF");
        }

        private void ApplyBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ApplyBtnOuterBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#0878CF");
            ApplyBtnInnerBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#0878CF");
        }

        private void mCpuCoresValue_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pasted text must match as a whole (anchored pattern), unlike the per-keystroke
            // check; non-text data is refused.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string clipboard = (string)e.DataObject.GetData(typeof(string));
                Regex regex = new Regex(String.Format("^[{0}-{1}]+$", mMinCpu, mMaxCpu));
                if (!regex.IsMatch(clipboard))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void mMemoryValue_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string clipboard = (string)e.DataObject.GetData(typeof(string));
                Regex regex = new Regex("^[0-9]+$");
                if (!regex.IsMatch(clipboard))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Converts TotalPhysicalMemory from bytes to MB: 8589934592 / 1048576 = 8192. If the query
        /// fails, GetSysInfo returns an empty string, the conversion throws, and "0" is returned.
        /// </summary>
        public static string RAM
        {
            get
            {
                int intMemSize = 0; //RAM size in MB
                try
                {
                    string str = GetSysInfo("Select TotalPhysicalMemory from Win32_ComputerSystem");
                    UInt64 totalPhysicalMemory = Convert.ToUInt64(str);
                    intMemSize = (int)(totalPhysicalMemory / (1024 * 1024));//Calc MB
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception when finding ram");
                    Logger.Error(ex.ToString());
                }
                return intMemSize.ToString();
            }
        }

        /// <summary>
        /// Joins every property value of every returned object with newlines and trims the end, so
        /// a one-property, one-object query yields just that value. Errors are logged and whatever
        /// was gathered is returned.
        /// </summary>
        public static string GetSysInfo(string query)
        {
            int counter = 0;
            string result = "";
            try
            {
                using (ManagementObjectSearcher search = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection items = search.Get())
                foreach (ManagementObject item in items)
                {
                    counter++;
                    PropertyDataCollection property = item.Properties;
                    foreach (PropertyData data in property)
                    {
                        result = result + data.Value.ToString() + '\n';
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }
            return result.Trim();
        }

        private void PopulateRAMRangeText()
        {
            try
            {
                // Keeps 1 GB for the host. For example, 8192 MB gives 7168, capped to 4096, or to
                // 3072 for a raw engine. 1792 MB gives 768, which is not above the minimum, so the
                // field is disabled and shows the low-memory text.
                int ram = int.Parse(RAM);
                int minusHostGB = ram - 1024;
                Logger.Info("Ram minus 1 GB : " + minusHostGB);
                mMaxRam = (minusHostGB > 4096) ? 4096 : minusHostGB;
                if (mMaxRam <= mMinRam)
                {
                    mMemoryValue.IsEnabled = false;
                    mMemoryRangeText.Content = LocaleStrings.GetLocalizedString("LOW_MEMORY_TEXT");
                }
                else
                {
                    if (EngineUtils.IsEngineRaw() && mMaxRam >= 3072)
                    {
                        mMaxRam = 3072;
                    }
                    else if (mMaxRam >= 4096)
                    {
                        mMaxRam = 4096;
                    }
                    
                    mMemoryValue.IsEnabled = true;
                    mMemoryRangeText.Content = String.Format("MB  ({0}-{1})", mMinRam, mMaxRam);

                    // Recommends 1024 MB when the cap is below 3072, otherwise 1536 MB.
                    if (mMaxRam < 3072)
                    {
                        mRecommendedRam.Content = LocaleStrings.GetLocalizedString("REC_MEM_TEXT") + "1024 MB";
                    }
                    else
                    {
                        mRecommendedRam.Content = LocaleStrings.GetLocalizedString("REC_MEM_TEXT") + "1536 MB";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Failed to set RAM range...Err: {0}", ex.ToString()));
            }
        }

        private void PopulateCPURangeText()
        {
            try
            {
                int cpuRunning = ParentWindow.EngineInstanceRegistry.VCPUs;
                mMaxCpu = Environment.ProcessorCount;
                // A raw engine or a single-core host disables the field and shows "1". In that
                // branch mMaxCpu keeps the raw processor count.
                if (EngineUtils.IsEngineRaw() || mMinCpu >= mMaxCpu)
                {
                    mCpuCoresValue.IsEnabled = false;
                    mCpuCoresValue.Text = "1";
                    mlblCpuCoresValue.Content = string.Empty;
                }
                else
                {
                    // Otherwise the maximum is the processor count capped at 4.
                    if (mMaxCpu >= 4)
                    {
                        mMaxCpu = 4;
                    }

                    mCpuCoresValue.IsEnabled = true;
                    mlblCpuCoresValue.Content = String.Format("({0}-{1})", mMinCpu, mMaxCpu);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to set CPU range... Err : " + ex.ToString());
            }
        }
    }
}
