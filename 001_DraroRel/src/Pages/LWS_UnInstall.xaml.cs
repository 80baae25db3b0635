/*
 * Shows a prompt page that fades in and takes input once the fade-in ends. When the Install button
 * is clicked, the page fades out and raises PageClosedCallback as the fade-out completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DraroRel.Pages
{
    /// <summary>
    /// Interaction logic for LWS_UnInstall.xaml
    /// </summary>
    public partial class LWS_UnInstall : Grid
    {
        #region Constructor
        public LWS_UnInstall()
        {
            MainWindow.LogEvent("LWS_UnInstall: constructor");
            InitializeComponent();

            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;

            // bind Core window objects
            this.DataContext = this;
        }
        #endregion

        /// <summary>
        /// Raised only from FadeOutStoryboard_Completed, after the user has chosen to go on.
        /// </summary>
        public event PageClosedEventHandler PageClosedCallback;
        #region Storyboard events

        #region StartUp, Shutdown Storyboards

        Storyboard FadeInStoryboard;
        Storyboard FadeOutStoryboard;

        #endregion
        #endregion

        #region UI Event Handlers

        /// <summary>
        /// Triggered when user click Install button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Install_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("LWS_UnInstall: btn_Install_Click: user wants to proceed with LWS uninstallation and then EvroTra install");
            // Input is turned off before the fade-out, so a second click cannot start it again;
            // with no storyboard, the click does nothing.
            if (FadeOutStoryboard != null)
            {
                this.IsHitTestVisible = false;
                FadeOutStoryboard.Begin();
            }
        }


        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            this.PageClosedCallback();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Runs storyboard animation
        /// </summary>
        public void Run()
        {
            // Input is turned on by FadeInStoryboard_Completed, not here, so the page ignores
            // clicks while it fades in.
            MainWindow.LogEvent("LWS_UnInstall: Run");
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }


        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            this.IsHitTestVisible = true;
        }
        #endregion      

    }
}
