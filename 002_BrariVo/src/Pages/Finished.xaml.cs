/*
 * Last wizard page: it fades in, then ends the application. The app closes either when the user
 * clicks Continue or one minute after the fade-in completes. The options link opens the address
 * stored in the OptionsPage application resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BrariVo.Pages
{
	public partial class Finished : Grid
	{
		private Storyboard FadeInStoryboard;

		/// <summary>
		/// Started when the page has faded in; its tick closes the wizard a minute later.
		/// </summary>
		DispatcherTimer _closeInstallerTimer = new DispatcherTimer();

		public Finished()
		{
            MainWindow.LogEvent("** UNINSTALLATION UI **: Finish: constructor");
			InitializeComponent();
			FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
			// Wired here but only started once the fade-in finishes, so the one-minute countdown
			// never begins while the page is still appearing.
			_closeInstallerTimer.Tick += new EventHandler(CloseInstaller_Ticked);
			_closeInstallerTimer.Interval = TimeSpan.FromMinutes(1);
		}

		public void Run()
		{
            MainWindow.LogEvent("** UNINSTALLATION UI **: Finish: Run");
			if (FadeInStoryboard != null)
			{
				FadeInStoryboard.Begin();
			}
		}

		/// <summary>
		/// Opens options webpage
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// </summary>
		private void OptionsPage_MouseDown(object sender, MouseButtonEventArgs e)
		{
            MainWindow.LogEvent("** UNINSTALLATION UI **: Finish: OptionsPage_MouseDown");
			string optionspage = Application.Current.TryFindResource("OptionsPage") as string;
			// A missing resource leaves the click with no effect; the event is still marked
			// handled.
			if (optionspage != null)
			{
				System.Diagnostics.Process.Start(optionspage);
			}
			e.Handled = true;
		}

		private void CloseInstaller_Ticked(object sender, EventArgs e)
		{
            MainWindow.LogEvent("** UNINSTALLATION UI **: Finish: CloseInstaller_Ticked");
			// Shutdown ends the app, so the timer needs no Stop call.
			Application.Current.Shutdown();
		}

		private void FadeInStoryboard_Completed(object sender, EventArgs e)
		{
            MainWindow.LogEvent("** UNINSTALLATION UI **: Finish: FadeInStoryboard_Completed");
			// If FadeInStoryboard is missing, this handler never runs, and the page closes only
			// through Continue.
			_closeInstallerTimer.Start();

			IsHitTestVisible = true;
		}

		private void btn_Continue_Click(object sender, RoutedEventArgs e)
		{
            MainWindow.LogEvent("** UNINSTALLATION UI **: Finish: btn_Continue_Click");
			Application.Current.Shutdown();
		}

		
	}
}
