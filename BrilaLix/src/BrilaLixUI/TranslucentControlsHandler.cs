/*
 * Manages two external key-mapping UI processes for the main window's VM, both started through
 * RunCKeyMapUI: the key-map editor and the translucent on-screen controls overlay. The editor is
 * launched on a background thread that waits for the process to exit, and its state is kept in
 * static fields. Overlay launch, show, hide, transparency and close run one at a time on a
 * SerialWorkQueue. The overlay window is found by the title "BSCNKEYMAPWND_" plus the VM name and
 * is driven with WM_COPYDATA, ShowWindow and WM_CLOSE. Button state is carried by an "_off" image
 * suffix, copied from the landscape bottom-bar button to the portrait and full-screen buttons.
 * When the editor's advanced settings open, the overlay is hidden and is shown again after the
 * editor exits.
 */
using BrilaLix.Common;
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace BrilaLix.BrilaLixUI
{
	internal class TranslucentControlsHandler
	{
		MainWindow ParentWindow;
		/// <summary>
		/// Written inside queued work items, so a caller on another thread can read a value from
		/// before the pending work has run.
		/// </summary>
		internal bool mTranslucentControlsVisible;
		internal IntPtr mTranslucentControlsHandle = IntPtr.Zero;
		/// <summary>
		/// Set by KeyMapAdvancedSettingOpened and consumed once by the editor thread after the
		/// editor process exits.
		/// </summary>
		private static bool mReShowTranslucentControlsAfterKeyMapClose = false;
		private static bool mIsKeyMapDisplaying = false;
		private static string mKeyMapVmName = "";
		private static Process mKeyMapProcess = null;
		/// <summary>
		/// Started in the constructor. Every window operation on the overlay goes through this
		/// queue, in the order it was enqueued.
		/// </summary>
		private SerialWorkQueue workQueue = new SerialWorkQueue();
		/// <summary>
		/// True while KeyMapButtonHandler is killing the editor itself. It tells the waiting thread
		/// not to reset the displaying flag and side handle again, and that thread clears it
		/// afterwards.
		/// </summary>
		private static bool mClosingKeymap = false;
		internal TranslucentControlsHandler(MainWindow window)
		{
			ParentWindow = window;
			workQueue.Start();
		}

		public void SwitchKeyMapButtonHandler()
		{
			ParentWindow.Dispatcher.Invoke(new Action(delegate ()
			{
				// The landscape button is the reference state. For example, a name ending in
				// "_off" loses the suffix, key mapping is enabled and the tooltip is rebound;
				// otherwise "_off" is appended and key mapping is disabled.
				if (ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ImageName.EndsWith("_off"))
				{
					ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ImageName =
							ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ImageName.Replace("_off", string.Empty);
					BrilaLixUIBinding.Bind(ParentWindow.mBottomBar.mKeyMapSwitchLandscape, "KeyMappingEnabled");
					ParentWindow.mFrontendHandler.EnableKeyMapping(true);
				}
				else
				{
					ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ImageName =
							ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ImageName + "_off";
					BrilaLixUIBinding.Bind(ParentWindow.mBottomBar.mKeyMapSwitchLandscape, "KeyMappingDisabled");
					ParentWindow.mFrontendHandler.EnableKeyMapping(false);
				}
				// The portrait and full-screen buttons copy the image and tooltip just set, so all
				// three stay in step.
				ParentWindow.mBottomBar.mKeyMapSwitchPortrait.ImageName =
						ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ImageName;
				ParentWindow.mBottomBar.mKeyMapSwitchPortrait.ToolTip =
						ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ToolTip;
				ParentWindow.mFullScreenTopBar.mKeyMapSwitchFullScreen.ImageName =
						ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ImageName;
				ParentWindow.mFullScreenTopBar.mKeyMapSwitchFullScreen.ToolTip =
						ParentWindow.mBottomBar.mKeyMapSwitchLandscape.ToolTip;
			}));
		}

		private static IntPtr mKeyMapSideWindowHandle = IntPtr.Zero;
		/// <summary>
		/// Returns the side-window handle only for the VM whose editor was last launched. The
		/// handle is looked up by window title on the first request after a reset, and the method
		/// returns Zero for any other VM or when no window is found.
		/// </summary>
		internal IntPtr GetKeyMapSideWindowHandle(string vmName)
		{
			if (mKeyMapVmName == vmName)
			{
				if (mKeyMapSideWindowHandle == IntPtr.Zero)
				{
					AddKeyMapSideWindowHandle(vmName);
				}
				return mKeyMapSideWindowHandle;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// With the default ignoreSameVM true, a running editor is killed whatever its VM. If it
		/// belonged to the current VM the call ends there, acting as a toggle off; otherwise it
		/// falls through and launches the editor for the current VM. With false, only an editor of
		/// the current VM, compared case-insensitively, is killed, and nothing is launched.
		/// </summary>
		public void KeyMapButtonHandler(bool ignoreSameVM = true)
		{
			if (mIsKeyMapDisplaying)
			{
				if (ignoreSameVM || String.Compare(mKeyMapVmName, ParentWindow.mVmName, true) == 0)
				{
					try
					{
						if (ignoreSameVM)// Dont set this if showing keymapui of other vm
						{
							mClosingKeymap = true;
						}
						mKeyMapSideWindowHandle = IntPtr.Zero;
						// Kill throws if the process is null or already gone. The exception is
						// logged, and mIsKeyMapDisplaying is still cleared below.
						mKeyMapProcess.Kill();
					}
					catch (Exception ex)
					{
						Logger.Warning("Exception when killing keymap process " + ex.ToString());
					}
					mIsKeyMapDisplaying = false;
					if (String.Compare(mKeyMapVmName, ParentWindow.mVmName, true) == 0)
					{
						return;
					}
				}
			}
			if (!mIsKeyMapDisplaying)
			{
				if (ignoreSameVM)// Dont set this if showing keymapui of other vm
				{
					mKeyMapVmName = ParentWindow.mVmName;
					string topBarActiveTabPackageName = ParentWindow.mTopBar.mAppTabButtons.SelectedTab.PackageName;
					// This builds the editor's command line from the VM name, the quoted frontend
					// window title, the selected tab's package and the user's locale.
					string args =
								string.Format("vmname={0} fename=\"{1}\" -p {2} lang=lang_{3}",
							ParentWindow.mVmName, ParentWindow.mFrontendHandler.mWindowTitle, topBarActiveTabPackageName, RegistryManager.Instance.UserSelectedLocale);
					// Any earlier waiting thread that is still alive is aborted, so only one
					// thread waits on an editor process.
					if (mKeyMapThread != null && mKeyMapThread.IsAlive)
					{
						Logger.Debug("Aborting thread running keymapui.exe");
						mKeyMapThread.Abort();
					}
					mKeyMapThread = new Thread(() => {
						try {
							mKeyMapProcess = BrilalixProcessHelper.RunCKeyMapUI(args);
							// The displaying flag becomes true only once RunCKeyMapUI has returned
							// a process.
							mIsKeyMapDisplaying = true;
							mKeyMapProcess.WaitForExit();
							// The state is reset here only on a natural exit; after a kill,
							// KeyMapButtonHandler has already reset it.
							if (!mClosingKeymap)
							{
								mIsKeyMapDisplaying = false;
								mKeyMapSideWindowHandle = IntPtr.Zero;
							}
							mClosingKeymap = false;
							// If the overlay was hidden for advanced settings, it is re-shown
							// exactly once, and then focus returns to the frontend.
							if (mReShowTranslucentControlsAfterKeyMapClose)
							{
								mReShowTranslucentControlsAfterKeyMapClose = false;
								ParentWindow.TranslucentControlHandler.SetTranslucentControls(true);
							}
							ParentWindow.mFrontendHandler.FocusFrontend();
						} catch (Exception ex) {
							Logger.Error("Error loading Key Mapping UI" + ex.ToString());
							mIsKeyMapDisplaying = false;
							mKeyMapSideWindowHandle = IntPtr.Zero;
						}
					});
					mKeyMapThread.IsBackground = true;
					mKeyMapThread.Start();
				}
            }
        }
        Thread mKeyMapThread;

		/// <summary>
		/// When setAccordingToRegistry is false, display is first stored as the registry flag. The
		/// images flip only if they disagree with that flag. For example, if the flag is true and
		/// the landscape image has no "_off" suffix, true != false holds and the method returns
		/// without changes.
		/// </summary>
		internal void SwitchTranslucentControlsImage(bool display, bool setAccordingToRegistry)
		{
			ParentWindow.Dispatcher.Invoke(new Action(delegate ()
			{
				if (!setAccordingToRegistry)
				{
					RegistryManager.Instance.TranslucentControlsEnabled = display;
				}
				if (RegistryManager.Instance.TranslucentControlsEnabled != ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName.EndsWith("_off"))
				{
					return;
				}
				if (ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName.EndsWith("_off"))
				{
					ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName =
								ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName.Replace("_off", string.Empty);
				}
				else
				{
					ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName =
								ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName +
								"_off";
				}
				ParentWindow.mBottomBar.mTranslucentControlsButtonPortrait.ImageName =
							ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName;
				ParentWindow.mBottomBar.mTranslucentControlsSliderButton.ImageName =
						ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName;
				ParentWindow.mFullScreenTopBar.mTranslucentControlsButton.ImageName =
						ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName;
				ParentWindow.mFullScreenTopBar.mTranslucentControlsSliderButton.ImageName =
						ParentWindow.mBottomBar.mTranslucentControlsButtonLandscape.ImageName;
			}));
		}

		internal void KeyMapAdvancedSettingOpened()
		{
			// The side-window handle is dropped so that GetKeyMapSideWindowHandle looks it up
			// again on the next request.
			mKeyMapSideWindowHandle = IntPtr.Zero;
			if (ParentWindow.TranslucentControlHandler.mTranslucentControlsVisible)
			{
				mReShowTranslucentControlsAfterKeyMapClose = true;
				ParentWindow.TranslucentControlHandler.SetTranslucentControls(false);
			}
		}

		/// <summary>
		/// The value is always saved to the registry. A value of 0 turns the overlay off through
		/// ToggleTranslucentControls and stops there. Any other value turns the overlay on if it is
		/// hidden, then queues a message carrying the value as text.
		/// </summary>
		internal void SliderValueChanged(double newValue)
		{
			RegistryManager.Instance.TranslucentControlsTransparency = newValue;
			if (newValue == 0)
			{
				if (mTranslucentControlsVisible)
					ToggleTranslucentControls();

				return;
			}

			if (!mTranslucentControlsVisible)
				ToggleTranslucentControls();

			workQueue.Enqueue(new SerialWorkQueue.Work(() =>
			{
				if (!InteropWindow.IsWindow(mTranslucentControlsHandle))
					SetTranslucentControls(true);

				InteropWindow.COPYDATASTRUCT copyDataStruct =
						InteropWindow.COPYDATASTRUCT.CreateForString(259, newValue.ToString(), true);
				IntPtr copyDataPtr =
						Marshal.AllocCoTaskMem(Marshal.SizeOf(copyDataStruct));
				Marshal.StructureToPtr(copyDataStruct, copyDataPtr, false);

				// SendMessage returns only after the target has handled WM_COPYDATA, so both
				// memory blocks are freed after the receiver is done with them.
				InteropWindow.SendMessage(
						mTranslucentControlsHandle,
						InteropWindow.WM_COPYDATA,
						IntPtr.Zero,
						copyDataPtr);
				Marshal.FreeCoTaskMem(copyDataStruct.lpData);
				Marshal.FreeCoTaskMem(copyDataPtr);
			}));
		}

		/// <summary>
		/// The registry flag, not mTranslucentControlsVisible, decides the direction. Both branches
		/// update the buttons and the flag at once, but the window change is only queued.
		/// </summary>
		internal void ToggleTranslucentControls()
		{
			if (RegistryManager.Instance.TranslucentControlsEnabled)
			{
				SwitchTranslucentControlsImage(false, false);
				SetTranslucentControls(false);
			}
			else
			{
				SwitchTranslucentControlsImage(true, false);
				SetTranslucentControls(true);
			}
		}

		#region helpertranslucentcontrolsetter

		/// <summary>
		/// If no window has that title, the cached handle is left unchanged, so callers check it
		/// again with IsWindow.
		/// </summary>
		private void AddTranslucentControlHandle()
		{
			IntPtr hClassWnd = InteropWindow.FindWindow(null, "BSCNKEYMAPWND_" + ParentWindow.mVmName);
			if (hClassWnd != IntPtr.Zero)
			{
				mTranslucentControlsHandle = hClassWnd;
			}
		}

		private void AddKeyMapSideWindowHandle(string vmName)
		{
			IntPtr hClassWnd = InteropWindow.FindWindow(null, "BSCNKEYMAPSIDEWND_" + ParentWindow.mVmName);
			if (hClassWnd != IntPtr.Zero)
			{
				mKeyMapSideWindowHandle = hClassWnd;
			}
		}

		/// <summary>
		/// The overlay opens only when the selected tab has key-mapping files, the registry flag is
		/// on and a frontend handle exists. On a MOBA tab the video must also have been shown,
		/// unless ignoreMoba is true. If the first three conditions hold but the MOBA check fails,
		/// nothing is queued.
		/// </summary>
		internal void OpenTranslucentControls(bool ignoreMoba = false)
		{
			if (ParentWindow.mTopBar.mAppTabButtons.SelectedTab.KeyMappingFilesAvailable()
						&& RegistryManager.Instance.TranslucentControlsEnabled
						&& ParentWindow.mFrontendHandler.mFrontendHandle != IntPtr.Zero)
			{
				if (ignoreMoba || ((ParentWindow.mTopBar.mAppTabButtons.SelectedTab.IsMOBATab && ParentWindow.mTopBar.mAppTabButtons.SelectedTab.IsMOBAVideoShown) || !ParentWindow.mTopBar.mAppTabButtons.SelectedTab.IsMOBATab))
				{
					SetTranslucentControls(true);
				}
			}
			else
			{
				SetTranslucentControls(false);
			}
		}

		internal void CloseTranslucentControls()
		{
			// WM_CLOSE goes to the cached window if it is still valid, and otherwise to a window
			// found by title. The handle and the visibility flag are cleared in either case.
			workQueue.Enqueue(new SerialWorkQueue.Work(() =>
			{
				if (mTranslucentControlsHandle != IntPtr.Zero && InteropWindow.IsWindow(mTranslucentControlsHandle))
				{
					InteropWindow.SendMessage(
							mTranslucentControlsHandle, InteropWindow.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
				}
				else
				{
					IntPtr hClassWnd = InteropWindow.FindWindow(null, "BSCNKEYMAPWND_" + ParentWindow.mVmName);
					if (hClassWnd != IntPtr.Zero)
					{
						InteropWindow.SendMessage(hClassWnd, InteropWindow.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
					}
				}
				mTranslucentControlsHandle = IntPtr.Zero;
				mTranslucentControlsVisible = false;
			}));
		}

		internal void SetTranslucentControls(bool isShow)
		{
			workQueue.Enqueue(new SerialWorkQueue.Work(() =>
			{
				if (isShow)
				{
					var args =
								string.Format(
										"-tips vmname={0} fename=\"{1}\" lang=lang_{2}",
										ParentWindow.mVmName, ParentWindow.mFrontendHandler.mWindowTitle, RegistryManager.Instance.UserSelectedLocale);

					// These launch arguments also serve as the message payload when an overlay
					// window already exists.
					args += " -p " + ParentWindow.mTopBar.mAppTabButtons.SelectedTab.PackageName;
					if (mTranslucentControlsHandle == IntPtr.Zero ||
							!InteropWindow.IsWindow(mTranslucentControlsHandle))
					{
						AddTranslucentControlHandle();
						if (mTranslucentControlsHandle == IntPtr.Zero ||
								!InteropWindow.IsWindow(mTranslucentControlsHandle))
						{
							mTranslucentControlsHandle = IntPtr.Zero;
							try
							{
								Process overlay = BrilalixProcessHelper.RunCKeyMapUI(args);

								// Setting visibility before the window appears, together with the
								// image switch, also stores the enabled flag in the registry.
								mTranslucentControlsVisible = true;
								AddTranslucentControlHandle();
								SwitchTranslucentControlsImage(true, false);

								// Blocks this queue, polling once a second, until the window
								// appears or the overlay process exits. Later queued items wait
								// behind it.
								while (mTranslucentControlsHandle == IntPtr.Zero && !overlay.HasExited)
								{
									Thread.Sleep(1000);
									AddTranslucentControlHandle();
								}

								// An overlay that exited without a window is not shown.
								mTranslucentControlsVisible = mTranslucentControlsHandle != IntPtr.Zero;
								if (mTranslucentControlsVisible)
									SliderValueChanged(RegistryManager.Instance.TranslucentControlsTransparency);
							}
							catch (Exception ex)
							{
								Logger.Error("Error loading Key Mapping UI" + ex.ToString());
							}
							// A newly launched overlay received its arguments on the command line,
							// so the WM_COPYDATA send below is skipped.
							return;
						}
					}

					InteropWindow.COPYDATASTRUCT copyDataStruct =
							InteropWindow.COPYDATASTRUCT.CreateForString(256, args, true);
					IntPtr copyDataPtr =
							Marshal.AllocCoTaskMem(Marshal.SizeOf(copyDataStruct));
					Marshal.StructureToPtr(copyDataStruct, copyDataPtr, false);

					InteropWindow.SendMessage(
							mTranslucentControlsHandle,
							InteropWindow.WM_COPYDATA,
							IntPtr.Zero,
							copyDataPtr);
					Marshal.FreeCoTaskMem(copyDataStruct.lpData);
					Marshal.FreeCoTaskMem(copyDataPtr);

					mTranslucentControlsVisible = true;
				}
				else
				{
					if (mTranslucentControlsHandle == IntPtr.Zero ||
							!InteropWindow.IsWindow(mTranslucentControlsHandle))
					{
						AddTranslucentControlHandle();
					}

					if (mTranslucentControlsVisible &&
							mTranslucentControlsHandle != IntPtr.Zero)
					{
						// ShowWindow returns the earlier visibility, not success: the overlay
						// failed to hide only when it is still visible.
						InteropWindow.ShowWindow(mTranslucentControlsHandle, InteropWindow.SW_HIDE);
						if (InteropWindow.IsWindowVisible(mTranslucentControlsHandle))
						{
							uint pid = 0;
							// if fails, kill process
							InteropWindow.GetWindowThreadProcessId(mTranslucentControlsHandle, ref pid);
							if (pid != 0)
							{
								Process process = Process.GetProcessById((int)pid);
								if (process != null)
								{
									process.Kill();
									// Passing true for setAccordingToRegistry leaves the registry
									// untouched and only realigns the buttons with its flag.
									SwitchTranslucentControlsImage(true, true);
								}
							}
						}
					}
					else
					{
						// This covers a hide request while no overlay is known to be shown: the
						// registry flag is set to disabled and the buttons show "_off".
						SwitchTranslucentControlsImage(false, false);
					}

					// Cleared on every hide path, including when the overlay was hidden normally
					// or its process was killed.
					mTranslucentControlsVisible = false;
				}
			}));
		}
		#endregion helpertranslucentcontrolsetter
	}
}
