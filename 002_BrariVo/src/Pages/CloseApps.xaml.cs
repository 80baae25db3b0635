/*
 * Page shown while files are locked: the user can retry, continue anyway or quit. Retry asks
 * MainCoreWindow.Actual whether the file is still locked. If it is free, the page clears
 * skipFileLockedFlag and fades out. If not, it shows a second message for three seconds before
 * restoring the first. Continue sets skipFileLockedFlag and fades out too. Either fade-out raises
 * PageClosedCallback when it finishes. Events are appended to a shared log file in the temp
 * folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Text;

namespace BrariVo.Pages
{
	public partial class CloseApps : Grid
	{

		/// <summary>
		/// Raised with no null check once the fade-out ends, so a handler must be attached before
		/// Retry or Continue can finish.
		/// </summary>
		public event PageClosedEventHandler PageClosedCallback;

		private Storyboard FadeInStoryboard;
		private Storyboard FadeOutStoryboard;

		/// <summary>
		/// Bound so the page can reach the window's core object, whose Actual member supplies
		/// IsFileLocked and skipFileLockedFlag.
		/// </summary>
		public static readonly DependencyProperty MainCoreWindowProperty =
	   DependencyProperty.Register("MainCoreWindow", typeof(ICoreUI), typeof(CloseApps), new PropertyMetadata(null));
		public ICoreUI MainCoreWindow
		{
			get { return (ICoreUI)GetValue(MainCoreWindowProperty); }
			set { SetValue(MainCoreWindowProperty, value); }
		}

		/// <summary>
		/// Appends one line, prefixed and ending in CRLF, to a log in the user's temp folder,
		/// written as UTF-16. GetTempPath ends with a separator, so plain concatenation forms a
		/// valid path. Write failures are swallowed, so logging never stops the page.
		/// </summary>
		public static void LogEvent(string strLogEntry)
		{

			string strLog = "- - - - -     GarlanixCapture UN Installer: Close Apps: " + strLogEntry + "\r\n";
			string strTempLog = System.IO.Path.GetTempPath();
			string strLogPath = strTempLog + "GarlanixCapture.log";
			try
			{
				System.IO.File.AppendAllText(strLogPath, strLog, Encoding.Unicode);
			}
			catch (Exception)   //eat the error if we cannot write to the log
			{
			}

		}

		/// <summary>
		/// Used as a one-shot: Retry starts it and its own tick stops it.
		/// </summary>
		private DispatcherTimer _increaseCountTimer = new DispatcherTimer();


		public CloseApps()
		{

			LogEvent("constructor: at the start");

			InitializeComponent();

			FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
			FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;

			_increaseCountTimer.Tick += IncreaseCountTimer_Elapsed;
			_increaseCountTimer.Interval = TimeSpan.FromSeconds(3);
		}

		public void Run()
		{
			LogEvent("Run: at the start");
			if (FadeInStoryboard != null)
			{
				FadeInStoryboard.Begin();
			}
		}

		private void btn_Yes_Share_Click(object sender, RoutedEventArgs e)
		{
			LogEvent("User clicked Retry: at the start");
			// A lock that clears within three seconds only takes effect on the next click; the
			// timer never retries the check.
			if (MainCoreWindow.Actual.IsFileLocked() == false)
			{
				LogEvent("User clicked Retry: IsFileLocked returned false, advance to install");
				MainCoreWindow.Actual.skipFileLockedFlag = false;
				// Stops a pending message swap left by an earlier failed retry.
				_increaseCountTimer.Stop();
				AdvanceToInstall(true);
			}
			else
			{
				LogEvent("User clicked Retry: IsFileLocked returned true, start timer");
				closeAppMsg.Visibility = Visibility.Collapsed;
				closeAppMsg2.Visibility = Visibility.Visible;
				// Restarting an already running timer resets its three-second countdown.
				_increaseCountTimer.Start();
			}

			
		}

		private void btn_No_Share_Click(object sender, RoutedEventArgs e)
		{
			LogEvent("User clicked Quit, shutting down");
			Application.Current.Shutdown();
		}

		private void btn_Continue_Click(object sender, RoutedEventArgs e)
		{
			MainCoreWindow.Actual.skipFileLockedFlag = true;
			AdvanceToInstall(true);
			LogEvent("User clicked Continue.");
		}

		

		/// <summary>
		/// OptIn is not read here; leaving depends only on FadeOutStoryboard being found.
		/// </summary>
		private void AdvanceToInstall(bool OptIn)
		{
			LogEvent("AdvanceToInstall");

			//// Dismiss the first installation page
			if (FadeOutStoryboard != null)
			{
				// Input is blocked while the page fades out.
				IsHitTestVisible = false;
				FadeOutStoryboard.Begin();
			}

		}

		/// <summary>
		/// Opens privacy policy webpage
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Privacy_Policy_Click(object sender, MouseButtonEventArgs e)
		{
			LogEvent("Privacy_Policy_Click: at the start");
			string privacyFile = Application.Current.TryFindResource("PrivacyPolicyPage") as string;
			if (privacyFile != null)
			{
				System.Diagnostics.Process.Start(privacyFile);
			}
			e.Handled = true;
		}

		/// <summary>
		/// Its completion is the only point where the page hands control back to its owner.
		/// </summary>
		private void FadeOutStoryboard_Completed(object sender, EventArgs e)
		{
			PageClosedCallback();

		}

		/// <summary>
		/// Input comes back only after the fade-in, so buttons can't be pressed while the page is
		/// still appearing.
		/// </summary>
		private void FadeInStoryboard_Completed(object sender, EventArgs e)
		{
			IsHitTestVisible = true;
		}

		/// <summary>
		/// Swaps the retry message back to the original prompt and stops the timer, so it fires
		/// once per retry.
		/// </summary>
		private void IncreaseCountTimer_Elapsed(object sender, System.EventArgs e)
		{
			closeAppMsg2.Visibility = Visibility.Collapsed;
			closeAppMsg.Visibility = Visibility.Visible;

			_increaseCountTimer.Stop();
		}
	   
	}
}
