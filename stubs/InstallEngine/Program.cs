// Stand-in for the product's setup engine, which starts a setup wizard and drives it. It copies
// nothing: it starts the wizard, waits until the wizard's Install page creates the "install
// started" mutex, waits a few seconds, posts WM_FINISH_COPYING (or, with "inferror",
// WM_INF_INSTALL_ERROR) to the wizard's main window, and prints the wizard's exit code.
// Usage: InstallEngine <wizard exe> [inferror] [the wizard's arguments]
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace InstallEngine
{
    static class Program
    {
        // Win32Helper's messages.
        const int WM_FINISH_COPYING = 0x500;
        const int WM_INF_INSTALL_ERROR = 0x502;

        // The name that MutexHelper.RegisterMessage(Messages.Install_Started) gives the mutex.
        const string InstallStartedMutex = "Global\\EvroTraInstaller{25AB561A-6021-4379-96FF-8949DCE5D718-Install_Started}";

        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: InstallEngine <wizard exe> [inferror] [the wizard's arguments]");
                return 1;
            }

            bool infError = args.Length > 1 && args[1] == "inferror";
            string wizardArguments = string.Join(" ", args.Skip(infError ? 2 : 1));

            using (Process wizard = Process.Start(args[0], wizardArguments))
            {
                Mutex installStarted;
                while (!Mutex.TryOpenExisting(InstallStartedMutex, out installStarted))
                {
                    if (wizard.WaitForExit(500))
                    {
                        Console.WriteLine("The wizard exited before the install started, with exit code {0}", wizard.ExitCode);
                        return wizard.ExitCode;
                    }
                }
                installStarted.Dispose();

                Console.WriteLine("Install started; copying...");
                Thread.Sleep(3000);

                PostMessage(wizard.MainWindowHandle, infError ? WM_INF_INSTALL_ERROR : WM_FINISH_COPYING, IntPtr.Zero, IntPtr.Zero);

                wizard.WaitForExit();
                Console.WriteLine("The wizard exited with code {0}", wizard.ExitCode);
                return wizard.ExitCode;
            }
        }
    }
}
