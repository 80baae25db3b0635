/*
 * Uninstall progress page. Run sets the data context and fades the page in. When the fade-in
 * finishes, the loading spinner starts and LaunchRealUninstall deletes cached folders under local
 * app data, signals through MutexHelper that the uninstall started, marks the core window busy and
 * waits for Win32Helper's InstallDoneCallback. That callback fades the page out and clears
 * FileLocked; the fade-out completion raises PageClosedCallback and clears InstallInProgress.
 * CoreWindow must be set before the storyboards run, because the handlers dereference it without
 * checks.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BrariVo.Util;
using DraroRel.Util;
using System;
using System.Windows.Input;

namespace BrariVo.Pages
{
    /// <summary>
    /// Interaction logic for Install.xaml
    /// </summary>
    public partial class Install : Grid
    {
        /// <summary>
        /// Service name passed to both "net stop" and "sc delete" in UninstallDaliService.
        /// </summary>
        private const string DALISERVICENAME = "TallaTroService";

        /***************************************/
        /***       XAML BOUND DEPENDENCIES   ***/
        /***************************************/
        public static readonly DependencyProperty CoreWindowProperty = DependencyProperty.Register("CoreWindow", typeof(ICoreUI), typeof(Install), new PropertyMetadata(null));

        // ** EVENTS **
        public event PageClosedEventHandler PageClosedCallback; // Callback to run when the page is closed

        private Storyboard FadeInStoryboard, FadeOutStoryboard, LoadingRotationStoryboard;
        private string LocalAppData
        {
            get
            {
                // The folder ends up as LocalApplicationData plus "Calbelia", e.g.
                // C:\Users\<user>\AppData\Local\Calbelia; every cleanup target lives under it.
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                return System.IO.Path.Combine(localAppData, "Calbelia");
            }
        }

        public Install()
        {
            LogEvent("Install constructor");
            InitializeComponent();

            // The storyboards are looked up from the named XAML elements, so resources defined on
            // InstallGrid and InstallCircle or their ancestors are found; a missing one stays
            // null.
            FadeInStoryboard = InstallGrid.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = InstallGrid.TryFindResource("FadeOutStoryboard") as Storyboard;

            LoadingRotationStoryboard = InstallCircle.TryFindResource("LoadingRotationStoryboard") as Storyboard;
        }

        protected void LogEvent(String logEntry)
        {
            MainWindow.LogEvent(String.Format("** Install.xaml.cs **: {0}", logEntry));
        }

        /// <summary>
        /// Recurses into inner exceptions first, so the deepest cause is logged before each outer
        /// message; a null exception logs nothing.
        /// </summary>
        protected void LogEvent(Exception exception)
        {
            if (null != exception)
            {
                if (null != exception.InnerException)
                {
                    LogEvent(exception.InnerException);
                }
                LogEvent(exception.Message);
            }
        }

        /// <summary>
        /// Deletes LocalAppData\Calbelia\subFolder recursively when it exists. Any failure is only
        /// logged, so the caller's remaining folders are still attempted.
        /// </summary>
        private void DeleteLocalAppDataSubFolder(string subFolder)
        {
            try
            {
                LogEvent(String.Format("Method Start: DeleteLocalAppDataSubFolder ({0})", subFolder));
                {
                    string captureFolder = System.IO.Path.Combine(LocalAppData, subFolder);

                    if (System.IO.Directory.Exists(captureFolder))
                    {
                        LogEvent(String.Format("Deleting {0}", captureFolder));
                        System.IO.Directory.Delete(captureFolder, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent(ex);
            }
            finally
            {
                LogEvent("Method End: DeleteLocalAppDataSubFolder");
            }
        }

        private void CleanUp()
        {
            try
            {
                LogEvent("Method Start: CleanUp");

                // Each entry is attempted on its own: if deleting "Capture\\cefcache" fails,
                // "Capture" is still tried, and if the nested folder is already gone, the Exists
                // check skips it.
                List<string> worklist = new List<string>();

                worklist.Add("Capture\\cefcache");
                worklist.Add("EvroTra\\cefcache");
                worklist.Add("Capture");
                worklist.Add("EvroTra");

                foreach (string subFolder in worklist)
                {
                    DeleteLocalAppDataSubFolder(subFolder);
                }
            }
            catch (Exception ex)
            {
                LogEvent(ex);
            }
            finally
            {
                LogEvent("Method End: CleanUp");
            }
        }

        public ICoreUI CoreWindow
        {
            get
            {
                return (ICoreUI)GetValue(CoreWindowProperty);
            }
            set
            {
                SetValue(CoreWindowProperty, value);
            }
        }

        /// <summary>
        /// Runs when Win32Helper raises InstallDoneCallback, which LaunchRealUninstall subscribes
        /// to.
        /// </summary>
        private void Instance_InstallDoneCallback()
        {
            LogEvent("Instance_InstallDoneCallback");
            if (null != FadeOutStoryboard)
            {
                FadeOutStoryboard.Begin();
            }
            LogEvent("after Instance_InstallDoneCallback, should be no file locked");
            // Dereferences CoreWindow.Actual, so CoreWindow must have been assigned before this
            // callback fires.
            CoreWindow.Actual.FileLocked = false;
        }

        /// <summary>
        /// A missing executable is logged and skipped without throwing. Start failures are caught
        /// and logged, so callers never see an exception.
        /// </summary>
        private void RunApplication(string filename, string arguments)
        {
            try
            {
                if (!System.IO.File.Exists(filename))
                {
                    LogEvent(string.Format("Application {0} not found.", filename));
                    return;
                }

                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = filename;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    // Run the external process & wait (max 3 seconds) for it to finish
                    process.Start();
                    // Returns after 3000 ms even if the process is still running; disposing the
                    // Process object releases only the handle and leaves the process alive.
                    process.WaitForExit(3000);
                }
            }
            catch (Exception e)
            {
                LogEvent(string.Format("Install: Encountered an error running {0} {1}.", filename, arguments));
                LogEvent(e);
            }
        }

        private void UninstallDaliService()
        {
            try
            {
                LogEvent("Attempt to uninstall DaliService...");
                // The service is stopped before deletion; because RunApplication swallows its own
                // errors, "sc delete" still runs when "net stop" fails or times out.
                RunApplication(System.IO.Path.Combine(Environment.SystemDirectory, "Net.exe"), string.Format("stop {0}", DALISERVICENAME));
                RunApplication(System.IO.Path.Combine(Environment.SystemDirectory, "SC.exe"), string.Format("delete {0}", DALISERVICENAME));
            }
            catch (Exception e)
            {
                LogEvent("Encountered an error while trying to uninstall DaliService...");
                LogEvent(e);
            }
        }
        public void Run()
        {
            LogEvent("Run()");
            // The data context is assigned here rather than in the constructor, so bindings
            // resolve only once Run is called.
            DataContext = this;

            if (null != FadeInStoryboard)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void LaunchRealUninstall()
        {
            LogEvent("LaunchRealUninstall()");

            // cleanup
            CleanUp();

            // Send notice that uninstall has begun
            if (!MutexHelper.RegisterMessage(MutexHelper.Messages.Install_Started))
                Trace.TraceError("[Mutex] Start install mutex is already registered.");

            // Cleared again in FadeOutStoryboard_Completed once the page has closed.
            CoreWindow.Actual.InstallInProgress = true;

            // Install done callback
            Win32Helper.instance.InstallDoneCallback += Instance_InstallDoneCallback;
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            LogEvent("FadeOutStoryboard_Completed()");
            // Invokes the event without a null check, so a handler must be attached before the
            // fade-out completes.
            PageClosedCallback();
            CoreWindow.Actual.InstallInProgress = false;
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            LogEvent("FadeInStoryboard_Completed");
            if (null != LoadingRotationStoryboard)
            {
                // The page accepts mouse input only when the spinner storyboard exists;
                // LaunchRealUninstall runs either way.
                IsHitTestVisible = true;
                LoadingRotationStoryboard.Begin();
                LogEvent("LoadingRotationStoryboard begin");
            }

            LogEvent("call LaunchRealUninstall");
            LaunchRealUninstall();
        }

        /// <summary>
        /// Counts clicks on the icon: the 11th click starts the fade-out and resets the counter to
        /// zero.
        /// </summary>
        int _clickCount = 0;
        private void IconGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _clickCount++;
            if (_clickCount > 10)
            {
                FadeOutStoryboard.Begin();
                _clickCount = 0;
            }
        }
    }
}
