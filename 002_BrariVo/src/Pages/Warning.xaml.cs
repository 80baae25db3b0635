/*
 * Warning page offering two choices. Run loads the title, body and both button captions from
 * localized resources for a key and starts the fade-in animation. Each button ends the process
 * with its own exit code, and that exit code is the only way the chosen option is reported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BrariVo.Pages
{
    /// <summary>
    /// Interaction logic for Warning.xaml
    /// </summary>
    public partial class Warning : Grid
    {
        /***************************************/
        /***       XAML BOUND DEPENDENCIES   ***/
        /***************************************/
        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register("IsShowing", typeof(bool), typeof(Warning), new PropertyMetadata(false));
        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        public static readonly DependencyProperty WarningMessageProperty = DependencyProperty.Register("WarningMessage", typeof(string), typeof(Warning), new PropertyMetadata(""));
        public string WarningMessage
        {
            get { return (string)GetValue(WarningMessageProperty); }
            set { SetValue(WarningMessageProperty, value); }
        }

        public static readonly DependencyProperty PrimaryButtonTextProperty = DependencyProperty.Register("PrimaryButtonText", typeof(string), typeof(Warning), new PropertyMetadata(""));
        public string PrimaryButtonText
        {
            get { return (string)GetValue(PrimaryButtonTextProperty); }
            set { SetValue(PrimaryButtonTextProperty, value); }
        }

        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("TitleText", typeof(string), typeof(Warning), new PropertyMetadata(""));
        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        public static readonly DependencyProperty SecondaryButtonTextProperty = DependencyProperty.Register("SecondaryButtonText", typeof(string), typeof(Warning), new PropertyMetadata(""));
        public string SecondaryButtonText
        {
            get { return (string)GetValue(SecondaryButtonTextProperty); }
            set { SetValue(SecondaryButtonTextProperty, value); }
        }

        private Storyboard FadeInStoryboard, FadeOutStoryboard;

        public Warning()
        {
            InitializeComponent();

            // The XAML bindings for the title, message and button texts resolve against this
            // control's own dependency properties.
            DataContext = this;

            // TryFindResource yields null when a storyboard is missing, which Run guards against.
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
        }

        /// <summary>
        /// For key "Update" this reads "Warn:Title:Update", "Warn:Body:Update",
        /// "Warn:ButtonPrimary:Update" and "Warn:ButtonSecondary:Update"; any missing resource, or
        /// one that is not a string, becomes null with no fallback.
        /// </summary>
        public void Run(string key)
        {
            TitleText = TryFindResource(String.Format("Warn:Title:{0}", key)) as string;
            WarningMessage = TryFindResource(String.Format("Warn:Body:{0}", key)) as string;
            PrimaryButtonText = TryFindResource(String.Format("Warn:ButtonPrimary:{0}", key)) as string;
            SecondaryButtonText = TryFindResource(String.Format("Warn:ButtonSecondary:{0}", key)) as string;

            // The texts are set before the fade starts, so the page appears with its content
            // already filled.
            if (null != FadeInStoryboard)
            {
                FadeInStoryboard.Begin();
            }
        }

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {

        }

        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Terminates the whole process; the primary choice is signalled only by
        /// ExitCodes.WarnPrimaryButton.
        /// </summary>
        private void Prim_Btn_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit((int)ExitCodes.WarnPrimaryButton);
        }

        /// <summary>
        /// Terminates the whole process with ExitCodes.WarnSecondaryButton, distinguishing this
        /// choice from the primary button.
        /// </summary>
        private void Second_Btn_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit((int)ExitCodes.WarnSecondaryButton);
        }
    }
}
