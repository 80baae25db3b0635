/*
 * Reboot prompt: both buttons write registry markers and then shut the application down. No
 * restart is started here. "Later" writes a machine-wide RunOnce entry and sets the machine
 * restart key's Enabled value to "0". "Restart" sets RebootNeeded to "1" under the current user's
 * key. PageClosedCallback is raised only through the fade-out, which no button here starts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;


namespace BrariVo.Pages
{

	public partial class Restart : Grid
	{
		
		public event PageClosedEventHandler PageClosedCallback;

		private Storyboard FadeInStoryboard;
		private Storyboard FadeOutStoryboard;

		public Restart()
		{
			InitializeComponent();
			FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
			FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
		}

		public void Run()
		{
			MainWindow.LogEvent("Restart: Run");
			if (FadeInStoryboard != null)
			{
				FadeInStoryboard.Begin();
			}
		}


		private void btn_Restart_later_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.LogEvent("Restart: btn_Restart_later_Click: user wants to restart later");

			RegistryKey rWriteKey = null;

			string rPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
			string rName = "GarlanixCaptureSetupNeedReboot";

			// Opened for writing rather than created, so if the RunOnce key is absent the value is
			// silently skipped.
			rWriteKey = Registry.LocalMachine.OpenSubKey(rPath, true);

			string rundll32Path = Environment.SystemDirectory + @"\rundll32.exe";
			MainWindow.LogEvent("_HKLMRunOnceRegistryKey = " + rWriteKey + " " + rName + " = " + rundll32Path);

			if (rWriteKey != null)
			{
				// The value is the bare rundll32 path with no arguments, run once at the next
				// logon.
				rWriteKey.SetValue(rName, rundll32Path);
			}

			RegistryKey restartKey = null;

			string restartPath = @"SOFTWARE\Calbelia\Capture\Restart";
			string restartName = "Enabled";

			// CreateSubKey opens the key if it already exists, so repeated clicks overwrite
			// Enabled instead of failing.
			restartKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(restartPath, RegistryKeyPermissionCheck.ReadWriteSubTree);


			if (restartKey != null)
			{
				restartKey.SetValue(restartName, "0");  //0 = user wants to restart later
			}

			Application.Current.Shutdown();
		}
		

		private void btn_Restart_Click(object sender, RoutedEventArgs e)
		{
			RegistryKey rWriteKey = null;


			string rPath = @"SOFTWARE\Calbelia\Capture\Restart";
			string rName = "RebootNeeded";
			// Written under the current user's hive, unlike the "later" path, which writes under
			// the local machine.
			rWriteKey = Registry.CurrentUser.CreateSubKey(rPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

			if (rWriteKey != null)
			{
				MainWindow.LogEvent("Close Apps: Registry key Created");
				rWriteKey.SetValue(rName, "1");
			}
			Application.Current.Shutdown();
		}

		

		private void AdvanceToInstall(bool OptIn)
		{
			if (FadeOutStoryboard != null)
			{
				IsHitTestVisible = true;
				FadeOutStoryboard.Begin();
			}

		}


		private void FadeOutStoryboard_Completed(object sender, EventArgs e)
		{
			PageClosedCallback();
		}

		private void FadeInStoryboard_Completed(object sender, EventArgs e)
		{
			IsHitTestVisible = true;
		}
	}
}
