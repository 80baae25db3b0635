/*
 * Asks whether to restart now or later, records the answer as the string value Enabled under a key
 * in HKEY_LOCAL_MACHINE, and shuts the application down either way. The key is created or opened
 * with write access when the page is built, so each button only writes "1" for now or "0" for
 * later. No restart is carried out here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace DraroRel.Pages
{
    public partial class Restart : Grid
    {
        public event PageClosedEventHandler PageClosedCallback;
        Storyboard FadeInStoryboard;
        Storyboard FadeOutStoryboard;

        private string _registryPath = "SOFTWARE\\Calbelia\\Capture\\Restart";
        private string _registryName = "Enabled";
        private RegistryKey _HKLMRestartRegistryKey;

        public Restart()
        {
            InitializeComponent();
            this.FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
            this.FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
            // Opening HKLM for writing needs sufficient rights; the null checks in the button
            // handlers cover a key that was not obtained, and in that case only the shutdown
            // happens.
            _HKLMRestartRegistryKey = Registry.LocalMachine.CreateSubKey(_registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        public void Run()
        {
            MainWindow.LogEvent("Restart: Run");
            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void btn_Yes_Share_Click(object sender, RoutedEventArgs e)
        {
            // Concatenation calls the key's ToString, or adds nothing when the key is null, so
            // this log line is written either way.
            MainWindow.LogEvent("Restart: btn_Yes_Share_Click: user wants to restart later: _HKLMRestartRegistryKey = " + _HKLMRestartRegistryKey);
            if (_HKLMRestartRegistryKey != null)
            {
                _HKLMRestartRegistryKey.SetValue(_registryName, "0");
            }
            Application.Current.Shutdown();
        }

        private void btn_No_Share_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Restart: btn_No_Share_Click: user wants to restart now: _HKLMRestartRegistryKey = " + _HKLMRestartRegistryKey);
            if (_HKLMRestartRegistryKey != null)
            {
                _HKLMRestartRegistryKey.SetValue(_registryName, "1");
            }
            Application.Current.Shutdown();
        }

        private void AdvanceToInstall(bool OptIn)
        {
            if (FadeOutStoryboard != null)
            {
                this.IsHitTestVisible = true;
                FadeOutStoryboard.Begin();
            }
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            // Throws a NullReferenceException if no handler is subscribed to PageClosedCallback.
            this.PageClosedCallback();
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            this.IsHitTestVisible = true;
        }
    }
}
