/*
 * Describes one running program for display; the caller supplies Icon.
 */
using System;
using System.Windows.Media;

namespace BrariVo.Pages
{
	public class RunningExe
	{
		public ImageBrush Icon { get; set; }
		public String ExeName { get; set; }
		public String DisplayName { get; set; }

		public RunningExe(String exeName)
		{
			ExeName = exeName;
			// Built from the bare name, so "notepad" is shown as "notepad.exe".
			DisplayName = exeName + ".exe";
		}
	}
}
