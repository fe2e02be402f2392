/*
 * Runs a slideshow that alternates between two image controls, switching between them with the
 * HideImage2 and HideImage1 storyboards. StartSlideShow collects photo file names and shows the
 * first image. Each show step loads the next path, starts a 6-second one-shot timer whose tick
 * calls the other step, and collects the file names again. F11, Escape or a double-click restore a
 * normal, bordered, resizable window, and closing the window stops the latest timer.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Slidecaster.WPF.Business;

namespace Slidecaster.WPF
{
    /// <summary>
    /// Interaction logic for SlideShowWindow.xaml
    /// </summary>
    public partial class SlideShowWindow : Window
    {
        /// <summary>
        /// Holds the most recently started timer, and each show step replaces it. Window_Closed
        /// stops this timer.
        /// </summary>
        private System.Windows.Forms.Timer m_slideTimer = null;

        public SlideShowWindow()
        {
            InitializeComponent();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11 || e.Key == Key.Escape)
                ExitFullScreenMode();
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ExitFullScreenMode();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            m_slideTimer.Stop();
        }

        private void ExitFullScreenMode()
        {
            // Maximized and minimized windows both go back to Normal; a window that is already
            // Normal is left alone.
            if (WindowState != WindowState.Normal)
            {
                this.WindowState = WindowState.Normal;
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.ResizeMode = ResizeMode.CanResize;
            }
        }

        public void StartSlideShow()
        {
            PathExtractor.Instance().CollectPhotoFileNames();
            ShowFirstImage();
        }

        private void ShowFirstImage()
        {
            string path = PathExtractor.Instance().GetNextPhotoFile().Path;

            // An empty path leaves the current image showing, but the timer below still starts, so
            // the slideshow tries again after 6 seconds.
            if (!string.IsNullOrEmpty(path))
            {
                SlideImage1.Source = BitmapFromUri(new Uri(path));

                Storyboard hideImage2 = (Storyboard)this.FindResource("HideImage2");
                hideImage2.Begin();
            }

            // A Windows Forms timer raises Tick through the UI thread's message loop, so the tick
            // handlers can set image sources directly. The 6000 ms interval is the time each photo
            // stays on screen.
            System.Windows.Forms.Timer TMR = new System.Windows.Forms.Timer();
            TMR.Tick += new EventHandler(timer1_Tick);
            TMR.Interval = 6000;
            TMR.Start();
            m_slideTimer = TMR;

            // Collecting again after each step picks up photos that appeared while the show was
            // running.
            PathExtractor.Instance().CollectPhotoFileNames();
        }

        /// <summary>
        /// Stopping the sender makes each timer fire only once. Otherwise every timer would keep
        /// ticking and each tick would start yet another timer.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Timer)sender).Stop();
            ShowSecondImage();
        }

        private void ShowSecondImage()
        {
            string path = PathExtractor.Instance().GetNextPhotoFile().Path;
            
            if (!string.IsNullOrEmpty(path))
            {
                SlideImage2.Source = BitmapFromUri(new Uri(path));

                Storyboard hideImage1 = (Storyboard)this.FindResource("HideImage1");
                hideImage1.Begin();
            }

            System.Windows.Forms.Timer TMR = new System.Windows.Forms.Timer();
            TMR.Tick += new EventHandler(timer2_Tick);
            TMR.Interval = 6000;
            TMR.Start();
            m_slideTimer = TMR;

            PathExtractor.Instance().CollectPhotoFileNames();
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Timer)sender).Stop();
            ShowFirstImage();
        }

        /// <summary>
        /// BitmapCacheOption.OnLoad reads the whole file during EndInit, so the file is not held
        /// open afterwards. Any failure returns null, which leaves that image slot empty.
        /// </summary>
        public BitmapImage BitmapFromUri(Uri source)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = source;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
            catch (IOException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
