/*
 * Runs the main window of the slideshow app. The constructor puts the assembly file version in the
 * title, creates the Server and gives it with this window to PathExtractor.Instance, and sets up
 * two WinForms timers. The dialog timer fires once a second to refresh the time-left label and
 * push SaveData.IsActive to the server. The picture timer starts only once a hot folder is set up,
 * and then asks PathExtractor to send photos. A non-null m_secondWindow means a slideshow is
 * running, and EnableDisableButtons bases the button states on that.
 */
namespace Slidecaster.WPF
{
    using Slidecaster.WPF.Business;
    using Slidecaster.WPF.Tcp;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using MessageBox = System.Windows.MessageBox;
    
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in the constructor but only started in Window_Loaded.
        /// </summary>
        public Server m_server { get; set; }

        /// <summary>
        /// The open slideshow window, or null when none is open; IsRunning and the button states
        /// depend on this being cleared when the window closes.
        /// </summary>
        private SlideShowWindow m_secondWindow = null;
        /// <summary>
        /// Holds the saved hot path, the time-left text and the active flag read by the dialog
        /// timer.
        /// </summary>
        internal SaveData SaveData = new SaveData();

        /// <summary>
        /// WinForms timers raise Tick on the UI thread, so the handlers can touch controls
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer m_pictureTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer m_dialogTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Only one activation dialog is kept at a time; it is reset to null through
        /// CloseActivateWindow.
        /// </summary>
        private Activate m_activateDialog = null;
        
        public MainWindow()
        {
            InitializeComponent();

            Assembly thisAssem = Assembly.GetExecutingAssembly();
            FileVersionInfo versionInfo =
          FileVersionInfo.GetVersionInfo(thisAssem.Location);
            string version = versionInfo.FileVersion;
            Title = string.Format("Slidecaster v{0}", version);

            ////////////////////////////////////////////////////////////
            //Ethernet Server///////////////////////////////////////////
            ////////////////////////////////////////////////////////////
            m_server = new Server();
            // This call passes the window and server; it runs before any of the later calls in
            // this class, all of which pass nulls.
            PathExtractor.Instance(this, m_server);


            lblTimeLeft.Visibility = System.Windows.Visibility.Visible;

            m_dialogTimer.Tick += DialogTimer_Tick;
            // 1000 ms, so the labels and active state refresh once a second.
            m_dialogTimer.Interval = 1000;
            m_dialogTimer.Start();

            m_pictureTimer.Tick += new EventHandler(timer1_Tick);
            // Seconds converted to milliseconds, e.g. 30 gives 30000; the timer is not started
            // here but in SetupSlideInfo.
            m_pictureTimer.Interval = PathExtractor.Instance(null, null).CheckForNewPhotosInSeconds * 1000;

            // The checkbox stays hidden, but AutoPurchase still reads its value.
            chkAutoPurchase.Visibility = System.Windows.Visibility.Hidden;

            PathTextBox.Text = SaveData.HotPath;

            // EnableDebug always returns false, so these labels are hidden and the debug branch of
            // DialogTimer_Tick never runs.
            if (EnableDebug == false)
            {
                lblRemoteStatusTitle.Visibility = System.Windows.Visibility.Hidden;
                lblRemoteStatus.Visibility = System.Windows.Visibility.Hidden;
                lblPictureCount.Visibility = System.Windows.Visibility.Hidden;
                lblPictureCountTitle.Visibility = System.Windows.Visibility.Hidden;
                lblShowImageCount.Visibility = System.Windows.Visibility.Hidden;
                lblShowImageCountTitle.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private bool EnableDebug
        {
            get
            {
                return false;
            }
        }


        private void ShutDownTimers()
        {
            m_dialogTimer.Stop();
            m_pictureTimer.Stop();
        }
        public bool IsRunning
        {
            get
            {
                return (null != m_secondWindow);
            }
        }

        ///////////////////////////////////////////
        //WPF events///////////////////////////////
        ///////////////////////////////////////////
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The server starts before the buttons are set, and it is marked inactive until the
            // first dialog tick sends the saved state.
            m_server.StartServer();
            EnableDisableButtons();
            SetActive(false);
        }

        public void SetActive(bool active)
        {
            m_server.SetActive(active);
        }
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            GetPath();
        }

        private void DialogTimer_Tick(object sender, EventArgs e)
        {
            var timeLeft = SaveData.FormattedTimeLeft;
            // Assigns the label only when the text has changed.
            if ((lblTimeLeft.Content as string) != timeLeft)
            {
                lblTimeLeft.Content = timeLeft;
            }

            // Sends the active state to the server on every tick, whether or not it changed.
            SetActive(SaveData.IsActive);

            if (EnableDebug)
            {
                lblPictureCount.Content = string.Format("{0} / {1}",
                                            PathExtractor.Instance(null, null).NumberFilesInDirectory,
                                            PathExtractor.Instance(null, null).HideFolderFileCount
                                         );

                lblShowImageCount.Content = string.Format("{0} / {1} / {2}",
                                            PathExtractor.Instance(null, null).NumberSelectedFromRemote,
                                            PathExtractor.Instance(null, null).PhotoCount,
                                            PathExtractor.Instance(null, null).NumberPhotosToShow
                                         );

                string status = "Disconnected";

                lblRemoteStatus.Foreground = Brushes.Red;
                // Shows Connected only when a server exists and reports valid clients.
                if (m_server != null && m_server.HasValidClients())
                {
                    status = "Connected";
                    lblRemoteStatus.Foreground = Brushes.Green;
                }
                lblRemoteStatus.Content = status;
            }
        }

        /// <summary>
        /// Returns true only when the user confirms a folder, which is then saved and applied; on
        /// cancel the path is left as it was.
        /// </summary>
        private bool GetPath()
        {
            System.Windows.Forms.FolderBrowserDialog openDialog = new System.Windows.Forms.FolderBrowserDialog();
            openDialog.ShowNewFolderButton = false;
            openDialog.Description = "Select a Hot Folder of images for the Slide Show";

            System.Windows.Forms.DialogResult result = openDialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                PathTextBox.Text = openDialog.SelectedPath;
                SetupSlideInfo();

                return true;
            }
            return false;
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            PathExtractor.Instance(null, null).SendIfServerConnected();
        }

        private void StartSlideshowButton_Click(object sender, RoutedEventArgs e)
        {
            // If slideshow window already open, just return
            if (IsRunning)
                return;

            // If the user hasn't selected a path, request one
            if (string.IsNullOrEmpty(PathTextBox.Text))
            {
                // A cancelled folder choice aborts the start. GetPath already calls
                // SetupSlideInfo, so only an existing path needs the else branch.
                if (!GetPath())
                    return;
            }
            else
            {
                SetupSlideInfo();
            }

            m_secondWindow = new SlideShowWindow();
            // The handler is attached before Show, so however the window is closed, m_secondWindow
            // is cleared and the buttons reset.
            m_secondWindow.Closed += new EventHandler(m_secondWindow_Closed);
            m_secondWindow.Show();
            m_secondWindow.StartSlideShow();

            EnableDisableButtons();

            // Refreshes the labels at once instead of waiting up to a second for the next tick.
            DialogTimer_Tick(null, null);
        }

        private void SetupSlideInfo()
        {
            // A typed path that does not exist is created rather than rejected.
            if (!Directory.Exists(PathTextBox.Text))
            {
                Directory.CreateDirectory(PathTextBox.Text);
            }

            SaveData.HotPath = PathTextBox.Text;
            SaveData.Save();

            PathExtractor.Instance(null, null).Path = PathTextBox.Text;
            // Calling this again after a path change keeps the same timer running.
            m_pictureTimer.Start();
        }

        private void StopSlideshowButton_Click(object sender, RoutedEventArgs e)
        {
            // After this, m_secondWindow is null and the buttons are back in the stopped state.
            m_secondWindow.Close();
            m_secondWindow_Closed(sender, e);
        }

        private void ToggleFullscreenButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsRunning)
            {
                // A maximized window goes back to a normal bordered, resizable one; any other
                // state becomes borderless, maximized and fixed in size.
                if (m_secondWindow.WindowState == WindowState.Maximized)
                {
                    m_secondWindow.WindowState = WindowState.Normal;
                    m_secondWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                    m_secondWindow.ResizeMode = ResizeMode.CanResize;
                }
                else
                {
                    m_secondWindow.WindowStyle = WindowStyle.None;
                    m_secondWindow.WindowState = WindowState.Maximized;
                    m_secondWindow.ResizeMode = ResizeMode.NoResize;
                }
            }
        }

        private void m_secondWindow_Closed(object sender, System.EventArgs e)
        {
            m_secondWindow = null;
            EnableDisableButtons();
        }

        /// <summary>
        /// Browse and Start work only while stopped, and Stop and Fullscreen only while running.
        /// </summary>
        private void EnableDisableButtons()
        {
            BrowseButton.IsEnabled = !IsRunning;
            StartSlideshowButton.IsEnabled = !IsRunning;
            StopSlideshowButton.IsEnabled = IsRunning;
            ToggleFullscreenButton.IsEnabled = IsRunning;
        }


        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            using (var browser = new System.Windows.Forms.WebBrowser())
            {
                // Uses a WinForms WebBrowser created only for this call and passes a new GUID as
                // the target frame name.
                browser.Navigate("http://itunes.apple.com/us/app/slidecaster-remote/id989776589?mt=8", Guid.NewGuid().ToString(), null, string.Empty);
            } 
        }

        private void btnActivatePro_Click(object sender, RoutedEventArgs e)
        {
            ShowActivateDialog();
        }

        public void ShowActivateDialog()
        {
            // If the dialog is already open, it is brought to the front instead of opening a
            // second one.
            if (null != m_activateDialog)
            {
                m_activateDialog.Activate();
                return;
            }
            m_activateDialog = new Activate(this);
            m_activateDialog.Show();
        }

        public bool IsActiveDialogActive()
        {
            if (null == m_activateDialog)
                return false;
            return true;
        }
        public void CloseActivateWindow()
        {
            // Only drops the reference and does not close the dialog, so the next
            // ShowActivateDialog creates a new one.
            m_activateDialog = null;
        }

        /// <summary>
        /// Closes both child windows and stops the timers so no tick runs while the main window
        /// shuts down.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (null != m_activateDialog)
            {
                m_activateDialog.Close();
            }
            if (null != m_secondWindow)
            {
                m_secondWindow.Close();
            }
            ShutDownTimers();
        }

        public bool AutoPurchase()
        {
            // IsChecked is nullable, and a null (indeterminate) value counts as false.
            return chkAutoPurchase.IsChecked.GetValueOrDefault(false);
        }
    }

}
