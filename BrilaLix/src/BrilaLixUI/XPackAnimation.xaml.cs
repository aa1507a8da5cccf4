/*
 * Plays a three-stage, frame-by-frame pack-opening animation inside a UserControl, then asks the
 * host window to show a popup for the package. The constructor sizes the grids and transform
 * centres from the window size and starts the opening stage. Each stage runs on its own background
 * thread and steps a counter through numbered PNG files under the install directory's
 * Animation\Xpack folder. It pushes each existing frame into a picture box through synchronous
 * Dispatcher.Invoke calls. When a stage's counter reaches 1000, it starts the next one: opening,
 * then flip, then closing, which collapses the grids and hands mPackageName to ShowXpackPopup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BrilaLix.Common;
using System.IO;
using System.Threading;

namespace BrilaLix.BrilaLixUI
{
    /// <summary>
    /// Interaction logic for XPackAnimation.xaml
    /// </summary>
    public partial class XPackAnimation : UserControl
    {
        /// <summary>
        /// Window hosting this control
        /// </summary>
        private MainWindow mMainWindow;

        /// <summary>
        /// Window hosting this control
        /// </summary>
        public MainWindow ParentWindow
        {
            // Resolves the hosting window lazily and caches it. The as-cast yields null when the
            // control is not inside a MainWindow, and a null result is looked up again on the next
            // read instead of being kept.
            get
            {
                if (null == mMainWindow)
                {
                    mMainWindow = Window.GetWindow(this) as MainWindow;
                }
                return mMainWindow;
            }
        }

        private string mPackageName = string.Empty;

        /// <summary>
        /// Field initializers run before the constructor body, so this path is set before
        /// AssignValues and the animation threads use it; it resolves to
        /// ClientInstallDir\Animation\Xpack.
        /// </summary>
        private readonly string mAnimationDirectory = Path.Combine(Path.Combine(BrilaLix.Common.RegistryManager.Instance.ClientInstallDir, "Animation"), "Xpack");

        public XPackAnimation(String pkg, double windowWidth, double windowHeight)
        {
            InitializeComponent();
            this.mPackageName = pkg;
            AssignValues(windowWidth, windowHeight);
            // Returns at once, since the frames are driven from a background thread and reach the
            // control through the dispatcher of the thread that created it.
            StartFirstAnimation(mAnimation);
        }

        private void AssignValues(double windowWidth, double windowHeight)
        {
            this.mframeImage.ImageName = System.IO.Path.Combine(mAnimationDirectory, "Front_Blank.png");
            this.mInnerCircleImage.ImageName = System.IO.Path.Combine(mAnimationDirectory, "GlowBand.png");
            this.mCircleEdgeImage.ImageName = System.IO.Path.Combine(mAnimationDirectory, "Edges.png");
            this.mframeImageback.ImageName = System.IO.Path.Combine(mAnimationDirectory, "XpackCard_Back.png");
            
            mXPackAnimationGrid.Width = windowWidth;
            mXPackAnimationGrid.Height = windowHeight;
            // The inner grid is half the window in each direction; for an 800x600 window it is
            // 400x300.
            animationgrid.Width = windowWidth / 2;
            animationgrid.Height = windowHeight / 2;

            // A quarter of the window size is the middle of the half-size inner grid, so every
            // transform pivots on its centre; for 800x600 that is (200,150).
            ScaleTransform11.CenterX = windowWidth / 4;
            ScaleTransform11.CenterY = windowHeight / 4;
            ScaleTransform12.CenterX = windowWidth / 4;
            ScaleTransform12.CenterY = windowHeight / 4;

            ScaleTransform1.CenterX = windowWidth / 4;
            ScaleTransform1.CenterY = windowHeight / 4;
            SkewTransform1.CenterX = windowWidth / 4;
            SkewTransform1.CenterY = windowHeight / 4;
            RotateTransform1.CenterX = windowWidth / 4;
            RotateTransform1.CenterY = windowHeight / 4;

            RotateTransform111.CenterX = windowWidth / 4;
            RotateTransform111.CenterY = windowHeight / 4;
        }

        /// <summary>
        /// Starts first animation.
        /// </summary>
        private void StartFirstAnimation(CustomPictureBox image)
        {
            try
            {
                var th = new Thread((() =>
                {
                    // An exception outside the per-frame handler ends the whole chain without a
                    // message, because the next stage is only started at the end of this block.
                    try
                    {
                        // Opening frames are numbered from 11. The file name is the prefix plus a
                        // three-digit counter, so i = 11 gives OpeningEffect\Comp 1_00011.png. The
                        // loop checks every number up to 999, whether or not the files exist.
                        int i = 11;
                        bool isExist = false;
                        while (i < 1000)
                        {
                            // Invoke blocks until the UI thread has run the delegate, so isExist
                            // is set before the loop reads it, and i is used before the loop
                            // increments it.
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                // An error on a single frame is swallowed so the loop moves on to
                                // the next number.
                                try
                                {
                                    isExist = false;
                                    string imageUrl = Path.Combine(Path.Combine(this.mAnimationDirectory, "OpeningEffect"), "Comp 1_00");
                                    imageUrl += i.ToString("000") + ".png";
                                    if (File.Exists(imageUrl))
                                    {
                                        isExist = true;
                                        image.Visibility = Visibility.Visible;
                                        image.ImageName = imageUrl;
                                    }
                                    else
                                    {
                                        // A missing number hides the picture box instead of
                                        // stopping the loop, and it costs no wait because no sleep
                                        // follows it.
                                        this.mAnimation.Visibility = Visibility.Hidden;
                                    }
                                }
                                catch
                                {
                                }
                            }));
                            i++;
                            // Only shown frames wait 40 ms, giving at most about 25 frames per
                            // second; numbers without a file pass without delay.
                            if (isExist)
                                Thread.Sleep(40);
                        }
                        Thread.Sleep(60);
                        // Chains the flip stage from this thread; that stage starts its own
                        // thread, so this one ends right after the call.
                        RotateImage(mAnimation);
                    }
                    catch (System.Exception)
                    {
                    }
                }));
                // Background threads do not keep the process alive if the application exits in the
                // middle of the animation.
                th.IsBackground = true;
                th.Start();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Starts card flip animation.
        /// </summary>
        private void RotateImage(CustomPictureBox image)
        {
            try
            {
                var th = new Thread((() =>
                {
                    try
                    {
                        // Flip frames start at 1 under FlipCardEffect, with the same naming,
                        // hiding and 40 ms pacing as the opening stage.
                        int i = 1;
                        bool isExist = false;
                        while (i < 1000)
                        {
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                try
                                {
                                    isExist = false;
                                    string imageUrl = Path.Combine(Path.Combine(this.mAnimationDirectory, "FlipCardEffect"), "Comp 1_00");
                                    imageUrl += i.ToString("000") + ".png";
                                    if (File.Exists(imageUrl))
                                    {
                                        isExist = true;
                                        image.Visibility = Visibility.Visible;
                                        image.ImageName = imageUrl;
                                    }
                                    else
                                    {
                                        image.Visibility = Visibility.Hidden;
                                    }
                                }
                                catch
                                {

                                }
                            }));
                            i++;
                            if (isExist)
                                Thread.Sleep(40);
                        }
                        // Waits two seconds after the flip loop finishes before the closing stage
                        // begins.
                        Thread.Sleep(2000);
                        StartLastAnimation(mAnimation);
                    }
                    catch (System.Exception)
                    {
                    }
                }));
                th.IsBackground = true;
                th.Start();
            }
            catch (System.Exception)
            {
            }
        }

        

        /// <summary>
        /// Starts last animation.
        /// </summary>
        private void StartLastAnimation(CustomPictureBox image)
        {
            try
            {
                var th = new Thread((() =>
                {
                    try
                    {
                        // Closing frames start at 0 under LastEffect, so i = 0 gives
                        // LastEffect\Comp 1_00000.png.
                        int i = 0;
                        bool isExist = false;
                        while (i < 1000)
                        {
                            this.Dispatcher.Invoke((Action)(() =>
                            {
                                try
                                {
                                    isExist = false;
                                    string imageUrl = Path.Combine(Path.Combine(this.mAnimationDirectory, "LastEffect"), "Comp 1_00");
                                    imageUrl += i.ToString("000") + ".png";
                                    if (File.Exists(imageUrl))
                                    {
                                        isExist = true;
                                        image.Visibility = Visibility.Visible;
                                        image.ImageName = imageUrl;
                                    }
                                    else
                                    {
                                        image.Visibility = Visibility.Hidden;
                                    }
                                    // Because Invoke is synchronous, i here is the current frame
                                    // number. At frame 6 the front and back card grids are
                                    // collapsed while the remaining closing frames keep playing.
                                    if (i == 6)
                                    {
                                        this.mFrontGrid.Visibility = Visibility.Collapsed;
                                        this.mBackgrid.Visibility = Visibility.Collapsed;

                                    }
                                }
                                catch
                                {

                                }
                            }));
                            i++;
                            if (isExist)
                                Thread.Sleep(40);
                        }
                        // Runs after the counter has passed 999: on the UI thread it hides both
                        // grids, then passes the package name to the home app's popup. Reading
                        // ParentWindow here keeps the window lookup on the UI thread.
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            this.mXPackAnimationGrid.Visibility = Visibility.Collapsed;
                            this.animationgrid.Visibility = Visibility.Collapsed;
                            // ParentWindow, mWelcomeTab and mHomeApp are dereferenced without
                            // checks, so a null anywhere in the chain throws here and is caught by
                            // the surrounding handler, leaving the popup unshown.
                            ParentWindow.mWelcomeTab.mHomeApp.ShowXpackPopup(mPackageName);
                        }));
                    }
                    catch (System.Exception)
                    {
                    }
                }));
                th.IsBackground = true;
                th.Start();
            }
            catch (System.Exception)
            {
            }
        }

        private void animationgrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        

        private void mXPackAnimationGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
