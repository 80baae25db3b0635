/*
 * Final installer page. Every step is logged by appending a line to a log file in the user's temp
 * directory. Continue asks the main installer to launch the app and then shuts the UI down. The
 * support link opens a URL read from an application resource, and a tick handler shuts the
 * application down.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;


using System.Windows.Documents;
using System.Windows.Threading;
using System.Text;

namespace DraroRel.Pages
{
    /// <summary>
    /// Interaction logic for Finished.xaml
    /// </summary>
    public partial class Finished : Grid
    {
        public event PageClosedEventHandler PageClosedCallback;

        private Storyboard FadeInStoryboard;

        public Finished()
        {
            LogEvent("constructor");

            InitializeComponent();

            FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
        }

        public void LogEvent(string strLogEntry)
        {
            // Each entry gets a fixed prefix and ends with CRLF, so every call appends exactly one
            // line.
            string strLogMessage = "- - - - -     EvroTraInstaller: Finish Page: " + strLogEntry + "\r\n";
            // GetTempPath returns a path that ends with a directory separator, which lets the file
            // name be appended by plain concatenation.
            string strPath = System.IO.Path.GetTempPath();
            string FilePath = strPath + "EvroTra.log";

            try
            {
                // The text is written as UTF-16; any I/O failure is swallowed, so logging can
                // never interrupt the page.
                File.AppendAllText(FilePath, strLogMessage, Encoding.Unicode);
            }
            catch(Exception)
            {
                //do nothing
            }

        }
        #region Startup

        public void Run()
        {
            LogEvent("Run");

            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void OptionsPage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            LogEvent("OptionsPage_MouseDown: privacy policy");

            string strSupportPageUrl = Application.Current.TryFindResource("SupportPage") as string;

            if (strSupportPageUrl != null)
            {
                System.Diagnostics.Process.Start(strSupportPageUrl);
            }

            // Handling the mouse-down keeps it from bubbling to parent elements once the URL has
            // been opened.
            e.Handled = true;
        }

        private void CloseInstaller_Ticked(object sender, EventArgs e)
        {
            LogEvent("CloseInstaller_Ticked");

            // Close this program
            Application.Current.Shutdown();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            LogEvent("FadeInStoryboard_Completed");

            // Input is accepted only once the fade-in has finished.
            IsHitTestVisible = true;
        }

        private void btn_Continue_Click(object sender, RoutedEventArgs e)
        {
            //HKCU might be write protected for the main installer app as it executes elevated
            //therefor let the main installer app launch the app in non-elevated mode
            LogEvent("btn_Continue_Click: let the main installer launch the app in non-elevated mode.  Here we will only close the UI");
            // The launch request is sent before Shutdown, because nothing on this page runs after
            // the application closes.
            MainWindow.TellInstallerToLaunchApp(true);
            Application.Current.Shutdown();
        }

        #endregion
    }
}
