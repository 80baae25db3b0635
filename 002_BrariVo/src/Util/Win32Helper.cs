/*
 * Hooks the main window's message loop: the custom finish-copying message raises
 * InstallDoneCallback, and WM_CLOSE ends the process with the success code. The constructor stores
 * itself in a static field that the static hook reads, so it must be built after the main window
 * has a handle.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;


namespace BrariVo.Util
{
    public class Win32Helper
    {
        public const int WM_USER = 0x0400;
        public const int WM_FINISH_COPYING = WM_USER + 0x0100;
        public const int WM_CLOSE = 0x0010;

        public Win32Helper()
        {
            HwndSource source = HwndSource.FromHwnd((new WindowInteropHelper(Application.Current.MainWindow)).Handle);
            source.AddHook(new HwndSourceHook( WndProc ));

            // Each new instance replaces this reference, so every added hook raises the event on
            // the most recently built helper.
            instance = this;
        }

        public event InstallDoneEventHandler InstallDoneCallback;

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_FINISH_COPYING:

                    if (null == instance.InstallDoneCallback)
                    {
                        Trace.TraceError("[Installer] InstallDoneCallback is null.");
                    }
                    else
                    {
                        instance.InstallDoneCallback();
                    }
                    break;

                case WM_CLOSE:
                    // Ends the process at once with the success code instead of letting the window
                    // close normally.
                    Environment.Exit((int)ExitCodes.Success);
                    break;
            }
            // handled is never set, so WPF still processes every message, including these two.
            return IntPtr.Zero;
        }

        public static Win32Helper instance;
    }
}
