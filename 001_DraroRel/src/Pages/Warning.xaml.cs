/*
 * Shows a warning whose title, body and two button captions are looked up from resources by a key
 * passed to Run, and then fades it in. DataContext is set to the page itself, so XAML bindings
 * read these dependency properties. Neither button returns control to the caller: each ends the
 * process at once through Environment.Exit, using its own exit code that the launching process can
 * read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace DraroRel.Pages
{
    public partial class Warning : Grid
    {
        Storyboard FadeInStoryboard;
        Storyboard FadeOutStoryboard;

        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register("IsShowing", typeof(bool), typeof(Warning), new PropertyMetadata(false));
        /// <summary>
        /// The string properties default to an empty string, but Run overwrites all four, with null
        /// whenever a resource is missing.
        /// </summary>
        public static readonly DependencyProperty WarningMessageProperty = DependencyProperty.Register("WarningMessage", typeof(string), typeof(Warning), new PropertyMetadata(""));
        public static readonly DependencyProperty PrimaryButtonTextProperty = DependencyProperty.Register("PrimaryButtonText", typeof(string), typeof(Warning), new PropertyMetadata(""));
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("TitleText", typeof(string), typeof(Warning), new PropertyMetadata(""));
        public static readonly DependencyProperty SecondaryButtonTextProperty = DependencyProperty.Register("SecondaryButtonText", typeof(string), typeof(Warning), new PropertyMetadata(""));


        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }
        public string WarningMessage
        {
            get { return (string)GetValue(WarningMessageProperty); }
            set { SetValue(WarningMessageProperty, value); }
        }
        public string PrimaryButtonText
        {
            get { return (string)GetValue(PrimaryButtonTextProperty); }
            set { SetValue(PrimaryButtonTextProperty, value); }
        }
        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }
        public string SecondaryButtonText
        {
            get { return (string)GetValue(SecondaryButtonTextProperty); }
            set { SetValue(SecondaryButtonTextProperty, value); }
        }

        public Warning()
        {
            InitializeComponent();
            DataContext = this;

            this.FadeInStoryboard = TryFindResource("FadeInStoryboard") as Storyboard;
            this.FadeOutStoryboard = TryFindResource("FadeOutStoryboard") as Storyboard;
        }

        public void Run(string key)
		{
			// For key "Example" the lookups are "Warn:Title:Example", "Warn:Body:Example",
			// "Warn:ButtonPrimary:Example" and "Warn:ButtonSecondary:Example". The texts are set
			// before the fade-in starts, so they are in place when the page appears.
			this.TitleText = this.TryFindResource(String.Format("Warn:Title:{0}", key)) as string;
			this.WarningMessage = this.TryFindResource(String.Format("Warn:Body:{0}", key)) as string;
			this.PrimaryButtonText = this.TryFindResource(String.Format("Warn:ButtonPrimary:{0}", key)) as string;
			this.SecondaryButtonText = this.TryFindResource(String.Format("Warn:ButtonSecondary:{0}", key)) as string;

            if (this.FadeInStoryboard != null)
            {
                this.FadeInStoryboard.Begin();
            }
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {
        }

        private void Prim_Btn_Click(object sender, RoutedEventArgs e)
        {
            // Environment.Exit ends the process directly, not through Application.Current.Shutdown
            // as the other pages do; exit code 1 tells the parent process that the primary button
            // was chosen.
            Environment.Exit(1);
        }

        private void Second_Btn_Click(object sender, RoutedEventArgs e)
        {
            // Exit code 2 marks the secondary button.
            Environment.Exit(2);
        }
    }
}
