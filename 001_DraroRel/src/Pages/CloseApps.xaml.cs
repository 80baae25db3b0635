/*
 * Shown when files the installation needs are locked, and offers three ways out: retry, restart or
 * quit. Retry asks MainCoreWindow.Actual whether any file is still locked. If none is, it clears
 * skipFileLockedFlag and fades the page out. If one is, it shows the second message for three
 * seconds, and then a one-shot timer tick brings the first message back. Restart sets
 * skipFileLockedFlag, records RebootNeeded="1" under a current-user registry key and fades out.
 * Quit shuts the application down. When the fade-out ends, PageClosedCallback is raised.
 * MainCoreWindow must be set before Retry or Restart is clicked, because both read it without a
 * null check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Security.Principal;

namespace DraroRel.Pages
{
    /// <summary>
    /// Interaction logic for CloseApps.xaml
    /// </summary>
    public partial class CloseApps : Grid
    {
        #region PageClosedEventHandler/Caller

        /// <summary>
        /// When this page wants to close, it calls back to the main thread
        /// to show some other page
        /// </summary>
        public event PageClosedEventHandler PageClosedCallback;
        #endregion

        #region Dependency Properties

        /// <summary>
        /// A reference to the core UI, used to pass data between the views
        /// </summary>
        public ICoreUI MainCoreWindow
        {
            get { return (ICoreUI)GetValue(MainCoreWindowProperty); }
            set { SetValue(MainCoreWindowProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so the property is null until the host sets it.
        /// </summary>
        public static readonly DependencyProperty MainCoreWindowProperty =
           DependencyProperty.Register("MainCoreWindow", typeof(ICoreUI), typeof(CloseApps));

        #endregion


        #region Constructor
        
        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so its handler can change control
        /// visibility directly.
        /// </summary>
        DispatcherTimer _increaseCountTimer = new DispatcherTimer();

        public CloseApps()
        {
            InitializeComponent();

            FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;

            _increaseCountTimer.Tick += new EventHandler(IncreaseCountTimer_Elapsed); 
            // Example: Retry with a locked file at t=0 shows closeAppMsg2; at about t=3s the tick
            // shows closeAppMsg again.
            _increaseCountTimer.Interval = TimeSpan.FromSeconds(3);
            
        }

        public void Run()
        {
            MainWindow.LogEvent("Close Apps: Run " );

            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void btn_Retry_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Close Apps: btn_Retry_Click: user wants to retry");

            if(MainCoreWindow.Actual.IsFileLocked() == false)
            {
                MainWindow.LogEvent("Close Apps: btn_Retry_Click: file is not locked, continue installation");
                MainCoreWindow.Actual.skipFileLockedFlag = false;
                // The pending tick is stopped so it cannot swap the messages after the page has
                // started to leave.
                _increaseCountTimer.Stop();
                AdvanceToInstall(true);
                return;
            }

            MainWindow.LogEvent("Close Apps: btn_Retry_Click: at least one file is still locked");
            // The two messages are swapped; IncreaseCountTimer_Elapsed swaps them back.
            closeAppMsg2.Visibility = Visibility.Visible;
            closeAppMsg.Visibility = Visibility.Hidden;

            _increaseCountTimer.Start();
        }

        private void btn_Quit_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Close Apps: btn_Quit_Click: user wants to quit");
            Application.Current.Shutdown();
        }

        private void btn_Restart_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Close Apps: btn_Restart_Click: user wants to restart");

            // Restart sets the same flag that a successful Retry clears, so the installation goes
            // on even though files are still locked.
            MainCoreWindow.Actual.skipFileLockedFlag = true;

            //Add a registry to signal that we need to reboot.  
            RegistryKey _HKCURestart = null;
            string registryPath = @"SOFTWARE\Calbelia\Capture\Restart";
            string registryName = "RebootNeeded";

            // CreateSubKey opens or creates the key; unlike the Analytics page, this handle is
            // closed straight after the single write.
            _HKCURestart = Registry.CurrentUser.CreateSubKey(registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (_HKCURestart != null)
            {
                MainWindow.LogEvent("Close Apps: Registry key Created");
                _HKCURestart.SetValue(registryName, "1");
                // The key is closed only when it was opened; if CreateSubKey returned null, no
                // value is written and the page still advances.
                _HKCURestart.Close();
            }
            AdvanceToInstall(true);

}

        /// <summary>
        /// Fade out this page so that the installation can continue
        /// </summary>
        /// <param name="OptIn">Not used by this page</param>
        private void AdvanceToInstall(bool OptIn)
        {
            if (FadeOutStoryboard != null)
            {
                // Input is blocked while the page fades out.
                IsHitTestVisible = false;

                // The page itself closes only when this storyboard completes and
                // FadeOutStoryboard_Completed raises the callback.
                FadeOutStoryboard.Begin();
            }
        }
        
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Close Apps: FadeOutStoryboard_Completed");

            // Knock out the current page
            PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Close Apps: FadeInStoryboard_Completed");

            IsHitTestVisible = true;
        }

        private void IncreaseCountTimer_Elapsed(object sender, EventArgs e)
        {
            // The timer stops itself after one tick, so each failed Retry produces exactly one
            // swap back to the first message.
            closeAppMsg.Visibility = Visibility.Visible;
            closeAppMsg2.Visibility = Visibility.Hidden;
            _increaseCountTimer.Stop();
        }
        #endregion
    }
}
