/*
 * Shows a page for when no connection is available: Run fades it in and the quit button shuts the
 * application down. The retry button checks MainWindow.IsServerRunning and, on success, fades the
 * page out with hit testing switched off. The end of that fade-out raises PageClosedCallback,
 * which hands control back to whoever subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace DraroRel.Pages
{
    public partial class NoInternetConnection : Grid
    {
        /// <summary>
        /// Raised once the fade-out finishes; a subscriber must be attached first, since invoking
        /// the event with none attached throws a NullReferenceException.
        /// </summary>
        public event PageClosedEventHandler PageClosedCallback;
        Storyboard FadeInStoryboard;
        Storyboard FadeOutStoryboard;

        public NoInternetConnection()
        {
            InitializeComponent();
            // TryFindResource gives null for a missing resource, and the as-cast gives null for
            // one that is not a Storyboard; the page then neither fades in nor, in
            // AdvanceToInstall, starts closing.
            this.FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
            this.FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
        }

        public void Run()
        {
            MainWindow.LogEvent("No internet connection: Run");
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void btn_Yes_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("No internet connection: btn_Yes_Share_Click: user wants to quit");
            Application.Current.Shutdown();
        }

        private void btn_No_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("No internet connection: btn_No_Share_Click: user wants to try again");
            // When the check fails nothing happens, so the page stays up for another attempt.
            if (MainWindow.IsServerRunning() == true)
            {
                MainWindow.LogEvent("No internet connection: btn_No_Share_Click: connected, proceed with installation");
                AdvanceToInstall(false);
            }
        }

        private void AdvanceToInstall(bool OptIn)
        {
            if (FadeOutStoryboard != null)
            {
                // Blocks further clicks during the fade-out so the close is not started twice.
                this.IsHitTestVisible = false;
                FadeOutStoryboard.Begin();
            }
        }

        private void Privacy_Policy_Click(object sender, MouseButtonEventArgs e)
        {
            MainWindow.LogEvent("No internet connection: Privacy_Policy_Click");
            var privacyPolicyPage = Application.Current.TryFindResource("PrivacyPolicyPage") as string;
            if (privacyPolicyPage != null)
            {
                Process.Start(privacyPolicyPage);
            }

            // Marks the mouse event handled so it does not bubble on to parent elements.
            e.Handled = true;
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            this.PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            this.IsHitTestVisible = true;
        }
    }
}
