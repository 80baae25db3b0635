/*
 * Runs the welcome page: Run fades it in, and hit testing is enabled once the fade-in ends. The
 * install button disables hit testing again and fades the page out, and the fade-out's completion
 * raises PageClosedCallback. Clicking the licence text loads the RTF file named by
 * EULAFileLocation into rtb_EULA and plays ShowEULAStoryboard; if no file is there, the
 * OptionsPage resource is started instead. Two layout widths depend on whether the culture's
 * language code is "el".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DraroRel.Util;
using Path = System.IO.Path;

namespace DraroRel.Pages
{
    public partial class Welcome : Grid
    {
        public event PageClosedEventHandler PageClosedCallback;
        Storyboard FadeInStoryboard;
        Storyboard FadeOutStoryboard;
        Storyboard ShowEULAStoryboard;
        public static readonly DependencyProperty ShowingEulaProperty = DependencyProperty.Register("ShowingEula", typeof(bool), typeof(MainWindow), new PropertyMetadata(false));
        public static readonly DependencyProperty EULAFileLocationProperty = DependencyProperty.Register("EULAFileLocation", typeof(string), typeof(Welcome), new PropertyMetadata(""));

        /// <summary>
        /// In both cases the two widths add up to 624 (485 + 139, or 595 + 29), so only the split
        /// between them changes.
        /// </summary>
        public int CenterWidth { get { return CultureHelper.Instance.CultureObject.LanguageCode == "el" ? 485 : 595; }}
        public int BufferWidth { get { return CultureHelper.Instance.CultureObject.LanguageCode == "el" ? 139 : 29; }}

        public bool ShowingEula
        {
            get { return (bool)GetValue(ShowingEulaProperty); }
            set { SetValue(ShowingEulaProperty, value); }
        }
        public string EULAFileLocation
        {
            get { return (string)GetValue(EULAFileLocationProperty); }
            set { SetValue(EULAFileLocationProperty, value); }
        }

        public Welcome()
        {
            MainWindow.LogEvent("Welcome: constructor");
            InitializeComponent();
            this.FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
            this.FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
            this.ShowEULAStoryboard = TryFindResource("ShowEULAStoryboard") as Storyboard;
			// Set after InitializeComponent, so XAML bindings without an explicit source resolve
			// against this page.
			DataContext = this;
        }

        private void btn_Install_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.LogEvent("Welcome: btn_Install_Click");
            if (this.FadeOutStoryboard != null)
            {
                // Stops further clicks while the fade-out runs; FadeInStoryboard_Completed is what
                // turns hit testing back on.
                this.IsHitTestVisible = false;
                this.FadeOutStoryboard.Begin();
            }
        }

        private void Privacy_Policy_Click(object sender, MouseButtonEventArgs e)
        {
            MainWindow.LogEvent("Welcome: Privacy_Policy_Click");
            // Starts whatever the application-level OnLineEULAPage resource holds; nothing is
            // started when it is absent.
            var onLineEULAPage = Application.Current.TryFindResource("OnLineEULAPage") as string;
            if (onLineEULAPage != null)
            {
                Process.Start(onLineEULAPage);
            }

            e.Handled = true;
        }

        private void EULA_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow.LogEvent("Welcome: EULA_MouseDown");
            // A false result means no path or no file at that path, and the licence panel is then
            // not shown.
            if (LoadFile(EULAFileLocation, rtb_EULA) == false)
                {
                    var options = Application.Current.TryFindResource("OptionsPage") as string;
                    if (options != null)
                    {
                        Process.Start(options);
                    }
                }
                else
                {
                    if (this.ShowEULAStoryboard != null)
                    {
                        this.ShowEULAStoryboard.Begin();
                    }
                }
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
            // A handler must be subscribed before the fade-out ends, since raising the event with
            // none attached throws.
            this.PageClosedCallback();
        }

        public void Run()
        {
            MainWindow.LogEvent("Welcome: Run");
            if (this.FadeInStoryboard != null)
            {
                this.FadeInStoryboard.Begin();
            }
        }

        private static bool LoadFile(string filename, RichTextBox richTextBox)
        {
            // A null, empty or nonexistent path returns false without touching the box.
            if (string.IsNullOrEmpty(filename) || File.Exists(filename) == false)
            {
                return false;
            }

            using (var stream = File.OpenRead(filename))
            {
                // The range spans the whole document, so loading replaces earlier content instead
                // of appending to it; exceptions from opening or parsing the file propagate to the
                // caller.
                var range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                range.Load(stream, DataFormats.Rtf);
            }

            return true;
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
            this.IsHitTestVisible = true;
        }

        private void EULA_KeyDown(object sender, KeyEventArgs e)
        {
            MainWindow.LogEvent("Welcome: EULA_KeyDown");
			if (e.Key == Key.Return)
            {
                // Return does what a click does, falling back when the licence cannot be loaded.
                EULA_MouseDown(sender, null);
            }
        }
    }
}
