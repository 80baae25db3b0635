/*
 * Asks the user whether to share analytics and records the answer as "1" or "0" in the Enabled
 * value of a current-user registry key, which the constructor opens once and keeps open. Either
 * button saves the choice and starts the fade-out. When the fade-out ends, PageClosedCallback is
 * raised so the host can show the next page. Input is blocked during the fade-out and turned back
 * on when a fade-in completes. The privacy link opens a URL read from an application resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;
using Microsoft.Win32;

namespace DraroRel.Pages
{
    /// <summary>
    /// Interaction logic for Analytics.xaml
    /// </summary>
    public partial class Analytics : Grid
    {

        #region PageClosedEventHandler/Caller

        /// <summary>
        /// When this page wants to close, it calls back to the main thread
        /// to show some other page
        /// </summary>
        public event PageClosedEventHandler PageClosedCallback;

        #endregion


        #region Constructor
        
        private Storyboard FadeInStoryboard;
        private Storyboard FadeOutStoryboard;
        private RegistryKey _HKCUOptInOutRegistryKey;
        private string _registryPath = @"SOFTWARE\Calbelia\Capture\Analytics";
        private string _registryName = "Enabled";

        public Analytics()
        {
            MainWindow.LogEvent("Analytics: constructor");

            InitializeComponent();

            FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;

            // CreateSubKey opens the key if it already exists and creates it otherwise; the result
            // is kept in a field so AdvanceToInstall can write to it later, and that method skips
            // the write if it is null.
            _HKCUOptInOutRegistryKey = Registry.CurrentUser.CreateSubKey(_registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        public void Run()
        {
            MainWindow.LogEvent("Analytics: Run");

            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void btn_Yes_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Analytics: btn_Yes_Share_Click");
            AdvanceToInstall(true);
        }

        private void btn_No_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Analytics: btn_No_Share_Click");
            AdvanceToInstall(false);
        }

        /// <summary>
        /// save the value and fade out this page so that the installation can continue
        /// </summary>
        /// <param name="OptIn">Whether the user agreed to share analytics</param>
        private void AdvanceToInstall(bool OptIn)
        {
            MainWindow.LogEvent("Analytics: AdvanceToInstall: _HKCUOptInOutRegistryKey = " + _HKCUOptInOutRegistryKey);
            if (_HKCUOptInOutRegistryKey != null)
            {
                // The choice is stored as the string "1" or "0", not as a number, so anything
                // reading it must compare strings.
                _HKCUOptInOutRegistryKey.SetValue(_registryName, OptIn ? "1" : "0");
            }

            if (FadeOutStoryboard != null)
            {
                // Turning off hit testing stops a second Yes or No click while the page fades,
                // which would write the value again and restart the storyboard.
                IsHitTestVisible = false;

                FadeOutStoryboard.Begin();
            }
        }
        
        private void Privacy_Policy_Click(object sender, MouseButtonEventArgs e)
        {
            MainWindow.LogEvent("Analytics: Privacy_Policy_Click ");

            // The URL comes from the application's resources, so nothing is opened when no
            // resource by that name exists or it is not a string.
            string strPrivacyPolicyPageUrl = Application.Current.TryFindResource("PrivacyPolicyPage") as string;

            if (strPrivacyPolicyPageUrl != null)
            {
                System.Diagnostics.Process.Start(strPrivacyPolicyPageUrl);
            }

            // Marking the event handled stops the mouse-down from bubbling up to parent elements
            // after the link has been opened.
            e.Handled = true;
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Analytics: FadeOutStoryboard_Completed ");

            // Knock out the current page
            PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {

            MainWindow.LogEvent("Analytics: FadeInStoryboard_Completed ");

            // Turns hit testing back on, which AdvanceToInstall turns off while the page fades
            // out.
            IsHitTestVisible = true;
        }

        #endregion
    }
}
