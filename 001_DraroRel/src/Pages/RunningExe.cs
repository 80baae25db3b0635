/*
 * Holds one executable's name, a display name and an icon brush that the constructor leaves null.
 */
namespace DraroRel.Pages
{
    using System.Windows.Media;
    public class RunningExe
    {
        public ImageBrush Icon
        {
            get;
            set;
        }
        public string ExeName
        {
            get;
            set;
        }
        public string DisplayName
        {
            get;
            set;
        }

        public RunningExe(string exeName)
        {
            ExeName = exeName;
            // For example, "setup" gives the DisplayName "setup.exe".
            DisplayName = exeName + ".exe";
        }
    }
}
