/*
 * Drives the install page. After the fade-in it checks whether install files are locked, asks the
 * app holding them to close, re-checks the lock on timers, and then starts the install once no
 * blocking apps remain. A helper utility's exit code selects groups of process names, and each one
 * found running is listed in AppsThatMustClose; its exit removes the entry, and emptying the list
 * marks the install as started. Completion or an INF error reported by Win32Helper fades the page
 * out, and the end of the fade-out raises PageClosedCallback and clears InstallInProgress. Lock,
 * error and progress flags are written to CoreWindow.Actual, so CoreWindow must be set before the
 * fade-in completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Diagnostics;
using DraroRel.Util;
using System.Windows.Threading;
using System.IO;

namespace DraroRel.Pages
{
    /// <summary>
    /// Interaction logic for Install.xaml
    /// </summary>
    public partial class Install : Grid
    {
        public static readonly DependencyProperty CoreWindowProperty =
            DependencyProperty.Register("CoreWindow", typeof(ICoreUI), typeof(Install), new PropertyMetadata(null));

        /// <summary>
        /// The metadata default is one collection shared by every instance, so the constructor
        /// gives each page its own before subscribing to it.
        /// </summary>
        public static readonly DependencyProperty AppsThatMustCloseProperty =
            DependencyProperty.Register("AppsThatMustClose", typeof(ObservableCollection<RunningExe>), typeof(Install), new PropertyMetadata(new ObservableCollection<RunningExe>()));
        /// <summary>
        /// Service name passed to the net stop command by UninstallDaliService.
        /// </summary>
        private const string DALISERVICENAME = "MelneRio";

        #region Win32 function wrappers
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        #endregion

        // Globa App wait
        [DllImport("KERNEL32.DLL", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern IntPtr OpenEventW(UInt32 dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, string lpName);
        [DllImport("KERNEL32.DLL", SetLastError = true)]
        static extern bool SetEvent(IntPtr hEvent);
        [DllImport("KERNEL32.DLL", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hEvent);
        [DllImport("GDI32.DLL")]
        static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// Deletes the driver folder and everything under it; any failure, such as a file in use or
        /// denied access, is swallowed so the completion path goes on.
        /// </summary>
        public void CleanUp()
        {
            string path = @"C:\Program Files\Calbelia\EvroTra\bin\Dali Driver\";
            if (Directory.Exists(path))
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch
                {
                }
            }
        }

        public ICoreUI CoreWindow
        {
            get { return (ICoreUI)GetValue(CoreWindowProperty); }
            set { SetValue(CoreWindowProperty, value); }
        }

        public ObservableCollection<RunningExe> AppsThatMustClose
        {
            get { return (ObservableCollection<RunningExe>)GetValue(AppsThatMustCloseProperty); }
            set { SetValue(AppsThatMustCloseProperty, value); }
        }

        /// <summary>
        /// Raised from FadeOutStoryboard_Completed, so subscribers learn the page has closed.
        /// </summary>
        public event PageClosedEventHandler PageClosedCallback;

        /// <summary>
        /// Keeps a reference to each process whose Exited event is hooked in QueryPluginInstaller.
        /// </summary>
        private List<Process> _monitoredProcesses = new List<Process>();

        /// <summary>
        /// Ticks each minute once the install has started; every tick sets the same visibilities,
        /// so only the first tick changes anything on screen.
        /// </summary>
        private DispatcherTimer _increaseCountTimer = new DispatcherTimer();
        /// <summary>
        /// Bounds the wait for a closed app to exit at one minute; its IsEnabled state also tells
        /// the exit handlers whether the wait is still open.
        /// </summary>
        private DispatcherTimer _waitAppCloseTimer = new DispatcherTimer();
        /// <summary>
        /// Re-checks the file lock every 2 s after the app holding the files has exited.
        /// </summary>
        private DispatcherTimer _retryFileLockedTimer = new DispatcherTimer();

        /// <summary>
        /// Indexed by bit position in the plugin utility's exit code, the most significant of four
        /// bits first. The first group lists several process names and the others one each; one
        /// name appears in both of the first two groups.
        /// </summary>
        private readonly List<List<string>> blockingApps = new List<List<string>>()
        {
            new List<string>{"WINWORD", "InDesign", "Illustrator", "Adobe Premiere Pro", "Photoshop"},
            new List<string>{"WINWORD"},
            new List<string>{"EXCEL"},
            new List<string>{"POWERPNT"},
        };

        /// <summary>
        /// When the BrandName resource is missing, TryFindResource returns null and string.Format
        /// leaves that path segment empty.
        /// </summary>
        private string DALISERVICEFILENAME
        {
            get { return string.Format(@"C:\Program Files\{0}\EvroTra\bin\Service\MelneRio.exe", TryFindResource("BrandName")); }
        }

        public Install()
        {
            AppsThatMustClose = new ObservableCollection<RunningExe>();
            AppsThatMustClose.CollectionChanged += new NotifyCollectionChangedEventHandler(ItemChanged);

            InitializeComponent();

            FadeInStoryboard = this.InstallGrid.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.InstallGrid.TryFindResource("FadeOutStoryboard") as Storyboard;
            LoadingRotationStoryboard = this.InstallCircle.TryFindResource("LoadingRotationStoryboard") as Storyboard;

            _increaseCountTimer.Tick += new EventHandler(IncreaseCountTimer_Elapsed);
            _increaseCountTimer.Interval = TimeSpan.FromMinutes(1);

            _waitAppCloseTimer.Tick += new EventHandler(closeAppTimer_Elapsed);
            _waitAppCloseTimer.Interval = TimeSpan.FromMinutes(1);

            _retryFileLockedTimer.Tick += new EventHandler(fileLockedTimer_Elapsed);
            _retryFileLockedTimer.Interval = TimeSpan.FromSeconds(2);
        }

        /// <summary>
        /// Runs when Win32Helper reports the install done. It removes the driver folder, fades the
        /// page out and clears FileLocked; the fade-out's completion then closes the page.
        /// </summary>
        void Instance_InstallDoneCallback()
        {
            // clean up date dali driver folder
            CleanUp();

            MainWindow.LogEvent("Install: Instance_InstallDoneCallback");

            if (FadeOutStoryboard != null)
            {
                // wait for visibility to be retrieved
                MainWindow.LogEvent("Install: Instance_InstallDoneCallback");
                FadeOutStoryboard.Begin();
            }

            MainWindow.LogEvent("Install: after Instance_InstallDoneCallback, should be no file locked");
            this.CoreWindow.Actual.FileLocked = false;
        }


        /// <summary>
        /// Starts the file hidden, with redirected input and output, and waits up to 3 s; a missing
        /// file is only logged. Disposing the Process frees its handle but does not stop a process
        /// still running. Any exception is logged with every inner exception's message, so callers
        /// never see it thrown.
        /// </summary>
        private void RunApplication(string filename, string arguments)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    MainWindow.LogEvent(string.Format("Application {0} not found.", filename));
                    return;
                }

                using (Process process = new Process())
                {
                    // Run the app with argument.
                    process.StartInfo.FileName = filename;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.Start();

                    // Wait process to take action
                    // for 3 sec
                    process.WaitForExit(3000);
                }
            }
            catch (Exception ex)
            {
                MainWindow.LogEvent(string.Format("Install: Encountered an error running {0} {1}.", filename, arguments));
                Exception iex = ex;
                while (iex != null)
                {
                    MainWindow.LogEvent(iex.Message);
                    iex = iex.InnerException;
                }
            }
        }

        private void InstallDaliService()
        {
            try
            {
                MainWindow.LogEvent("Install: Attempt to install DaliService...");
                // Install runs before start; each step gets at most 3 s before the next begins,
                // whether or not it finished.
                this.RunApplication(DALISERVICEFILENAME, "-install");
                this.RunApplication(DALISERVICEFILENAME, "-start");
            }
            catch (Exception ex)
            {
                MainWindow.LogEvent("Install: Encountered an error while trying to install DaliSerivce.");
                Exception iex = ex;
                while (iex != null)
                {
                    MainWindow.LogEvent(iex.Message);
                    iex = iex.InnerException;
                }
            }
        }

        private void UninstallDaliService()
        {
            try
            {
                MainWindow.LogEvent("Install: Attempt to uninstall DaliService...");
                // Runs the system net tool with a stop command for the service; the service is
                // stopped, not removed.
                this.RunApplication(Path.Combine(Environment.SystemDirectory, "Net.exe"), string.Format("stop {0}", DALISERVICENAME));
            }
            catch (Exception ex)
            {
                MainWindow.LogEvent("Install: Encountered an error while trying to uninstall DaliSerivce.");
                Exception iex = ex;
                while (iex != null)
                {
                    MainWindow.LogEvent(iex.Message);
                    iex = iex.InnerException;
                }
            }
        }

        /// <summary>
        /// Called by Win32Helper when the INF install fails. It fades the page out and sets
        /// InfInstallError on the core window.
        /// </summary>
        void Instance_INF_Install_Error_Callback()
        {
            MainWindow.LogEvent("Install: Instance_INF_Install_Error_Callback");

            if (FadeOutStoryboard != null)
            {
                // wait for visibility to be retrieved
                MainWindow.LogEvent("Install: Instance_INF_Install_Error_Callback");
                FadeOutStoryboard.Begin();
            }

            // tell core window to display error
            MainWindow.LogEvent("Install: inf install error: tell core window to display error");
            this.CoreWindow.Actual.InfInstallError = true;
        }

        /// <summary>
        /// Runs on every change to AppsThatMustClose. When the last blocking app is removed and the
        /// list becomes empty, the install is marked started: the count timer starts,
        /// Install_Started is registered (a failed registration is only traced) and
        /// InstallInProgress is set. Any change that leaves entries stops the count timer.
        /// </summary>
        void ItemChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.AppsThatMustClose.Count == 0)
            {
                _increaseCountTimer.Start();

                if (!MutexHelper.RegisterMessage(MutexHelper.Messages.Install_Started))
                {
                    Trace.TraceError("[Mutex] Start install mutex is already registered.");
                }

                this.CoreWindow.Actual.InstallInProgress = true;
            }
            else
            {
                _increaseCountTimer.Stop();
            }
        }

        /// <summary>
        /// Exited is raised on a worker thread, so the removal is posted to the dispatcher at Send
        /// priority. The entry whose ExeName equals the exited process's name is removed, and that
        /// fires ItemChanged on the UI thread.
        /// </summary>
        public void OnProcessExited(object sender, EventArgs e)
        {
            Process closedProcess = sender as Process;

            this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    RunningExe app = this.AppsThatMustClose.Where(x => x.ExeName.Equals(closedProcess.ProcessName)).First();
                    this.AppsThatMustClose.Remove(app);
                }), System.Windows.Threading.DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Runs the plugin utility with /q and reads its exit code as a bit mask of blocking-app
        /// groups; when the utility's file is missing, nothing is listed.
        /// </summary>
        private void QueryPluginInstaller()
        {
            Process process = new Process();

            // Run the app with argument.
            process.StartInfo.FileName = @"C:\Program Files\Calbelia\FenleRix\PluginInstallerUtility.exe";
            process.StartInfo.Arguments = "/q";

            if (!File.Exists(process.StartInfo.FileName))
                return;

            try
            {
                // If the utility has not exited within 3 s, reading ExitCode throws
                // InvalidOperationException, and the outer catch only logs it.
                process.Start();

                // Wait process to take action
                // for 3 sec
                process.WaitForExit(3000);

                // Example: exit code 5 gives "101", which is padded to "0101". Characters 1 and 3
                // are '1', so groups 1 and 3 are scanned; the leftmost character maps to group 0.
                string result = Convert.ToString(process.ExitCode, 2); // convert int to binary string

                while (result.Length < this.blockingApps.Count)
                    result = "0" + result;

                for (int i = 0; i < result.Length; i++)
                {
                    if (result[i] == '1')
                    {
                        foreach (string app in this.blockingApps[i])
                        {
                            try
                            {
                                // Only the first process with the name is hooked and listed, even
                                // if several are running.
                                Process[] sameExeProcesses = Process.GetProcessesByName(app);

                                if (sameExeProcesses.Length == 0 || sameExeProcesses[0] == null)
                                    continue;

                                RunningExe RunningApp = new RunningExe(app);
                                // Exited fires only after EnableRaisingEvents is set.
                                sameExeProcesses[0].EnableRaisingEvents = true;
                                sameExeProcesses[0].Exited += new EventHandler(OnProcessExited);
                                this._monitoredProcesses.Add(sameExeProcesses[0]);

                                // Reading MainModule can throw for a process this one may not
                                // inspect; the catch below logs that and moves on to the next
                                // name.
                                RunningApp.DisplayName = sameExeProcesses[0].MainModule.FileVersionInfo.FileDescription;

                                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(sameExeProcesses[0].MainModule.FileName))
                                using (System.Drawing.Bitmap bitmap = icon.ToBitmap())
                                {
                                    IntPtr hBitmap = bitmap.GetHbitmap();
                                    BitmapSource bitmapsource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                                                    hBitmap,
                                                    IntPtr.Zero,
                                                    Int32Rect.Empty,
                                                    BitmapSizeOptions.FromEmptyOptions());
                                    // The bitmap source holds its own copy of the pixels.
                                    DeleteObject(hBitmap);

                                    RunningApp.Icon = new ImageBrush(bitmapsource);
                                }

                                // Adding fires ItemChanged with a non-empty list, and that stops
                                // the count timer.
                                this.AppsThatMustClose.Add(RunningApp);
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError("[BlockingApps] Failed to load process information for app: {0}. Error: {1}", app, ex.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("[BlockingApps] Failed to load process information for app: {0}. Error: {1}", process.StartInfo.FileName, ex.ToString());
            }
        }
        #region StartUp, Shutdown Storyboards

        Storyboard FadeInStoryboard;
        Storyboard FadeOutStoryboard;
        Storyboard LoadingRotationStoryboard;

        /// <summary>
        /// Entry point for the page. It sets DataContext so bindings see CoreWindow and
        /// AppsThatMustClose, then starts the fade-in, whose completion begins the lock check.
        /// </summary>
        public void Run()
        {
            MainWindow.LogEvent("Install: Run()");
            // bind Core window objects
            this.DataContext = this;

            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
            MainWindow.LogEvent("Install: after fadeinstoryboard");
        }

        /// <summary>
        /// Closes the page by raising PageClosedCallback and then clearing InstallInProgress. The
        /// fade-out is started by install completion, an INF error, a final lock failure or the
        /// hidden icon-click exit.
        /// </summary>
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Install: FadeOutStoryboard_Completed");
            this.PageClosedCallback();

            this.CoreWindow.Actual.InstallInProgress = false;
        }

        /// <summary>
        /// Switches the installing and description texts to their alternate versions once the
        /// install has run for a minute.
        /// </summary>
        private void IncreaseCountTimer_Elapsed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Install: IncreaseCountTimer_Elapsed");
            this.tb_Installing.Visibility = Visibility.Collapsed;
            this.tb_Installing2.Visibility = Visibility.Visible;
            this.tb_Description.Visibility = Visibility.Collapsed;
            this.tb_Description2.Visibility = Visibility.Visible;
        }
        #endregion

        #region UI Events

        /// <summary>
        /// Input and the spinner are enabled only when the rotation storyboard exists. If install
        /// files are locked, the app holding them is asked to close and the lock is checked again
        /// after it exits; otherwise the install starts at once.
        /// </summary>
        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            if (LoadingRotationStoryboard != null)
            {
                this.IsHitTestVisible = true;
                LoadingRotationStoryboard.Begin();
                MainWindow.LogEvent("Install: LoadingRotationStoryboard begin");
            }

            if (this.CoreWindow.Actual.IsFileLocked())
            {
                //Close app if files are locked
                //add on exited event
                CloseGlobalApp("EvroTra");
                MainWindow.LogEvent("Install: after CloseApp");
            }
            else
            {
                LaunchRealInstall();
            }
        }



        /// <summary>
        /// Counts clicks on the icon grid; the 11th click fades the page out and resets the count
        /// to zero.
        /// </summary>
        private int _clickCount = 0;

        private void IconGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this._clickCount++;

            if (this._clickCount > 10)
            {
                // allows for a back door out.
                this.FadeOutStoryboard.Begin();
                this._clickCount = 0;
            }
        }

        /// <summary>
        /// Ends the whole process at once with the UserQuit exit code.
        /// </summary>
        private void btn_Quit(object sender, RoutedEventArgs e)
        {
            // leave with error.
            Environment.Exit((int)InstallError.UserQuit);
        }
        #endregion

        #region monitor running process

        /// <summary>
        /// Asks the named app to close and waits up to a minute for it. With no running process,
        /// the lock is checked at once without retry. Otherwise only the first process is hooked,
        /// its main window gets WM_CLOSE, the global event is opened and set, and the wait timer
        /// starts; either OnGlobalAppExited or closeAppTimer_Elapsed ends the wait.
        /// </summary>
        public void CloseGlobalApp(string app)
        {
            MainWindow.LogEvent("Install: In CloseGlobalApp()");
            Process[] evroTraProcess = Process.GetProcessesByName(app);
            if (evroTraProcess.Length == 0 || evroTraProcess[0] == null)
            {
                CheckFileLock(false);
                return;
            }

            evroTraProcess[0].EnableRaisingEvents = true;
            evroTraProcess[0].Exited += new EventHandler(OnGlobalAppExited);

            SendMessage(evroTraProcess[0].MainWindowHandle, Win32Helper.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

            UInt32 EVENT_ALL_ACCESS = 0x001F0003;
            String eventName = "Global\\EvroTraGlobal-{CECFC129-1764-4980-9536-DE27FD2A2968}";
            // OpenEventW returns zero when the event does not exist, and then nothing is
            // signalled. The handle is kept in hEvent until OnGlobalAppExited or the wait's
            // timeout closes it.
            hEvent = OpenEventW(EVENT_ALL_ACCESS, false, eventName);

            if (hEvent != IntPtr.Zero)
            {
                SetEvent(hEvent);
            }

            _waitAppCloseTimer.Start();
        }

        /// <summary>
        /// Runs on a worker thread when the app exits. A stopped timer means the wait already timed
        /// out and the lock was already checked, so the exit is ignored. Otherwise the handle is
        /// closed, the wait ends, and the lock is checked on the UI thread with retry, since the
        /// lock may take a moment to clear.
        /// </summary>
        public void OnGlobalAppExited(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Install: In OnGlobalAppExited()");
            // After the wait timed out, closeAppTimer_Elapsed has checked the lock already.
            if (!_waitAppCloseTimer.IsEnabled)
                return;
            //EvroTraSignals are all set, now release the resource.
            CloseHandle(hEvent);
            _waitAppCloseTimer.Stop();
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                //EvroTra is terminated, LibUsb handle should be released, now lets retry file lock.
                CheckFileLock(true);
            }));
        }

        /// <summary>
        /// Does the same close-and-wait as CloseGlobalApp but without signalling the global event;
        /// OnAppExited ends this wait.
        /// </summary>
        public void CloseApp(string app)
        {
            MainWindow.LogEvent("Install: In CloseApp()");
            Process[] evroTraProcess = Process.GetProcessesByName(app);
            if (evroTraProcess.Length == 0 || evroTraProcess[0] == null)
            {
                CheckFileLock(false);
                return;
            }

            evroTraProcess[0].EnableRaisingEvents = true;
            evroTraProcess[0].Exited += new EventHandler(OnAppExited);

            SendMessage(evroTraProcess[0].MainWindowHandle, Win32Helper.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            _waitAppCloseTimer.Start();
            MainWindow.LogEvent("Install: after closemainwindow");
        }

        public void OnAppExited(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Install: In OnAppExited()");
            if (!_waitAppCloseTimer.IsEnabled)
                return;
            _waitAppCloseTimer.Stop();

            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                //EvroTra is terminated, now lets retry file lock.
                CheckFileLock(true);
            }));
        }

        /// <summary>
        /// Clears FileLocked, then asks the core window whether the files are locked. Free files
        /// start the install. Locked files start the 2 s retry timer when needRetry is true;
        /// otherwise the page fades out and FileLocked is set to true.
        /// </summary>
        public void CheckFileLock(bool needRetry)
        {
            MainWindow.LogEvent("Install: In CheckFileLock(), retry flag = " + needRetry);
            this.CoreWindow.Actual.FileLocked = false;
            if (this.CoreWindow.Actual.IsFileLocked())
            {
                MainWindow.LogEvent("Install: Files are locked");
                if (needRetry)
                {
                    _retryFileLockedTimer.Start();
                    return;
                }
                if (FadeOutStoryboard != null)
                {
                    // wait for visibility to be retrieved
                    FadeOutStoryboard.Begin();
                }

                this.CoreWindow.Actual.FileLocked = true;
            }
            else
            {
                LaunchRealInstall();
            }
        }



        #endregion
        /// <summary>
        /// Lists the blocking apps first. With none running, the install is marked started here;
        /// otherwise ItemChanged does it once the last one exits. Either way, the page then
        /// subscribes to Win32Helper's completion and INF error events.
        /// </summary>
        private void LaunchRealInstall()
        {
            MainWindow.LogEvent("Install: LaunchRealInstall()");
            QueryPluginInstaller();
            // no applications are open.
            if (AppsThatMustClose.Count == 0)
            {

                if (!MutexHelper.RegisterMessage(MutexHelper.Messages.Install_Started))
                {
                    Trace.TraceError("[Mutex] Start install mutex is already registered.");
                }

                this.CoreWindow.Actual.InstallInProgress = true;
                _increaseCountTimer.Start();
            }

            // Removed first, so a page launched again is subscribed once.
            Win32Helper.instance.InstallDoneCallback -= new DraroRel.Util.InstallDoneEventHandler(Instance_InstallDoneCallback);
            Win32Helper.instance.INF_Install_Error_Callback -= new DraroRel.Util.INF_Install_ErrorEventHandler(Instance_INF_Install_Error_Callback);
            Win32Helper.instance.InstallDoneCallback += new DraroRel.Util.InstallDoneEventHandler(Instance_InstallDoneCallback);
            Win32Helper.instance.INF_Install_Error_Callback += new DraroRel.Util.INF_Install_ErrorEventHandler(Instance_INF_Install_Error_Callback);

        }
        /// <summary>
        /// Reached when the app has not exited within a minute; the lock is checked once more, with
        /// no retry, and a later exit of the app is ignored.
        /// </summary>
        private void closeAppTimer_Elapsed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Install: closeAppTimer_Elapsed, can't close app");
            _waitAppCloseTimer.Stop();
            // Closes the handle opened by CloseGlobalApp; OnGlobalAppExited will not close it
            // again, because the timer is now stopped.
            CloseHandle(hEvent);
            CheckFileLock(false);
        }

        private int _retryCount;
        /// <summary>
        /// Each tick stops the timer, so ticks never overlap. The count is checked before the lock:
        /// ticks one and two re-check it, and the third gives up, fades out and sets FileLocked.
        /// With a 2 s interval, that is about 6 s after the first retry began.
        /// </summary>
        private void fileLockedTimer_Elapsed(object sender, EventArgs e)
        {
            MainWindow.LogEvent("Install: fileLockedTimer_Elapsed, try file lock again");
            _retryFileLockedTimer.Stop();
            _retryCount++;
            if (_retryCount > 2)
            {
                if (FadeOutStoryboard != null)
                {
                    // wait for visibility to be retrieved
                    FadeOutStoryboard.Begin();
                }

                this.CoreWindow.Actual.FileLocked = true;
                return;
            }

            //LibUsb file access might need some time to release, try check again if needed
            if (!this.CoreWindow.Actual.IsFileLocked())
            {
                LaunchRealInstall();
            }
            else
            {
                MainWindow.LogEvent("Install: Files are locked");
                _retryFileLockedTimer.Start();
            }
        }

        #region Global Event handling
        /// <summary>
        /// Holds the handle from OpenEventW, shared by CloseGlobalApp, OnGlobalAppExited and
        /// closeAppTimer_Elapsed; it is zero when the event did not exist.
        /// </summary>
        public IntPtr hEvent;
        #endregion
    }

}
