/*
 * First page: it records the analytics choice in the current user's registry, then hands off to
 * the next page. The key is opened or created in the constructor and written only when the user
 * agrees. Declining closes the application without writing anything. Agreeing stores "1", fades
 * the page out and raises PageClosedCallback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace BrariVo.Pages
{
	public partial class Start : Grid
	{
		
		public event PageClosedEventHandler PageClosedCallback;

		private Storyboard FadeInStoryboard;
		private Storyboard FadeOutStoryboard;

		private string _registryPath = @"SOFTWARE\Calbelia\Capture\Analytics";
		/// <summary>
		/// Stored as the strings "0" or "1", not as a DWORD.
		/// </summary>
		private string _registryName = "Enabled";   //0 = user doesn't want to opt into anlytics, 1 = to opt-in
		private RegistryKey _HKCUOptInOutRegistryKey;

		public Start()
		{
			InitializeComponent();
			FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
			FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
			// Created up front so the click only has to set a value; a null result makes
			// AdvanceToInstall skip the write.
			_HKCUOptInOutRegistryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
		}

		public void Run()
		{
			if (FadeInStoryboard != null)
			{
				FadeInStoryboard.Begin();
			}
		}

		private void btn_Yes_Share_Click(object sender, RoutedEventArgs e)
		{
			// The only caller, so the stored value is always "1" from this page.
			AdvanceToInstall(true);
		}

		private void btn_No_Share_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void AdvanceToInstall(bool OptIn)
		{
			if (_HKCUOptInOutRegistryKey != null)
			{
				_HKCUOptInOutRegistryKey.SetValue(_registryName, OptIn ? "1" : "0");
			}

			//// Dismiss the first installation page
			if (FadeOutStoryboard != null)
			{
				// Blocks clicks during the fade so a second click can't restart the storyboard.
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
			string privacyFile = Application.Current.TryFindResource("PrivacyPolicyPage") as string;
			if (privacyFile != null)
			{
				System.Diagnostics.Process.Start(privacyFile);
			}
			e.Handled = true;
		}

		private void FadeOutStoryboard_Completed(object sender, EventArgs e)
		{
			// Raised with no null check, so the owner must subscribe before the fade-out
			// completes.
			PageClosedCallback();
		}

		private void FadeInStoryboard_Completed(object sender, EventArgs e)
		{
			IsHitTestVisible = true;
		}

		
	}
}
