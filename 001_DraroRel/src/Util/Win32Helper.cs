/*
 * Custom window messages posted to the application's main window become calls to .NET events. The
 * constructor hooks a static WndProc into the main window's message loop and stores itself in the
 * static instance field, which WndProc reads to find the subscribers. So the helper must be
 * constructed after the main window has a window handle, and only the most recently constructed
 * instance receives the callbacks. Each recognised message invokes its event if anything is
 * subscribed and otherwise logs a trace error, and WM_CLOSE ends the process.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;


namespace DraroRel.Util
{
    public class Win32Helper
    {
        #region [Constants]

        /// <summary>
        /// WM_USER marks the start of the private message range: the three custom messages are
        /// 0x400 + 0x100 = 0x500, 0x501 and 0x502.
        /// </summary>
        public const int WM_USER = 0x400;
        public const int WM_FINISH_COPYING = WM_USER + 0x100;
        public const int WM_NO_INTERNET_CONNECTION = WM_USER + 0x101;
        public const int WM_INF_INSTALL_ERROR = WM_USER + 0x102;
        /// <summary>
        /// 0x10 is the standard Windows close message value.
        /// </summary>
        public const int WM_CLOSE = 0x10;

        #endregion

        #region [Properties]

        /// <summary>
        /// Event the handler called when install is done.
        /// </summary>
        public event InstallDoneEventHandler InstallDoneCallback;

        /// <summary>
        /// Event the handler called when no internet connection is detected.
        /// </summary>
        public event No_Internet_ConnectionEventHandler No_Internet_ConnectionCallback;

        /// <summary>
        /// Event the handler called when the INF install fails.
        /// </summary>
        public event INF_Install_ErrorEventHandler INF_Install_Error_Callback;

        #endregion

        #region [Statics]

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static Win32Helper instance;

        #endregion

        #region [Methods]

        /// <summary>
        /// Constructor sets the Window handler.
        /// </summary>
        public Win32Helper()
        {
            // If the main window has no window handle yet, Handle is zero, FromHwnd returns null
            // and AddHook throws, so this must run after the window's source is initialized.
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(Application.Current.MainWindow).Handle);
            source.AddHook(WndProc);
            // The static field lets the static WndProc reach this object's events; a later
            // construction replaces it.
            instance = this;
        }

        /// <summary>
        /// Message event handler.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Messages other than these four pass through without any action here.
            switch (msg)
            {
                case WM_FINISH_COPYING:
                    MainWindow.LogEvent("WM_FINISH_COPYING: at the start");
                    // instance is set in the same constructor that adds the hook, so it is
                    // non-null whenever this hook runs.
                    if (instance.InstallDoneCallback == null)
                    {
                        Trace.TraceError("[Installer] InstallDoneCallback is null.");
                    }
                    else
                    {
                        MainWindow.LogEvent("WM_FINISH_COPYING: call InstallDoneCallback");
                        instance.InstallDoneCallback();
                    }
                    break;
                // This case, unlike the other two, writes nothing through MainWindow.LogEvent.
                case WM_NO_INTERNET_CONNECTION:
                    if (instance.No_Internet_ConnectionCallback == null)
                    {
                        Trace.TraceError("[Installer] No_Internet_ConnectionCallback is null.");
                    }
                    else
                    {
                        instance.No_Internet_ConnectionCallback();
                    }
                    break;
                case WM_INF_INSTALL_ERROR:
                    MainWindow.LogEvent("WM_INF_INSTALL_ERROR: at the start");
                    if (instance.INF_Install_Error_Callback == null)
                    {
                        Trace.TraceError("[Installer] INF_Install_Error_Callback is null.");
                    }
                    else
                    {
                        MainWindow.LogEvent("WM_INF_INSTALL_ERROR: call INF_Install_Error_Callback");
                        instance.INF_Install_Error_Callback();
                    }
                    break;
                case WM_CLOSE:
                    // Environment.Exit ends the process at once with code 0 instead of closing the
                    // window through WPF, so the break after it is never reached.
                    Environment.Exit(0); // This should be the normal app exit
                    break;
            }
            // handled is never set and zero is returned, so WPF still processes every message,
            // including the ones matched above.
            return IntPtr.Zero;
        }

        #endregion
    }
}
