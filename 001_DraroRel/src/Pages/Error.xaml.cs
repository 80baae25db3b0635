/*
 * Shows an error panel whose title and message come from string resources named after an error
 * key, then fades it in. The three dependency properties are bound through a DataContext pointing
 * at the panel itself, so Run only assigns them and starts the fade-in. The Okay button ends the
 * whole process with a fixed exit code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DraroRel.Pages
{
    /// <summary>
    /// Interaction logic for Error.xaml
    /// </summary>
    public partial class Error : Grid
    {
        public static readonly DependencyProperty IsShowingProperty =
            DependencyProperty.Register("IsShowing", typeof(bool), typeof(Error), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to an empty string, but Run sets it to null when the message resource is
        /// missing.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(Error), new PropertyMetadata(""));

        public static readonly DependencyProperty ErrorTitleProperty =
            DependencyProperty.Register("ErrorTitle", typeof(string), typeof(Error), new PropertyMetadata(""));

        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public string ErrorTitle
        {
            get { return (string)GetValue(ErrorTitleProperty); }
            set { SetValue(ErrorTitleProperty, value); }
        }

        #region Constructor
        public Error()
        {
            InitializeComponent();

            // bind Core window objects
            this.DataContext = this;

            // Each lookup gives null when the resource is absent; Run then updates the text
            // without animating.
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
        }
        #endregion

        #region StartUp, Shutdown Storyboards

        Storyboard FadeInStoryboard;
        Storyboard FadeOutStoryboard;

        #endregion

        #region Public Methods
        /// <summary>
        /// Shows the error text for the given key and runs storyboard animation
        /// </summary>
        /// <param name="key"></param>
        public void Run(string key)
        {
            // For key "X" the message comes from "Err:X" and the title from "Err:XTitle"; a
            // missing or non-string resource becomes null through the as cast.
            ErrorMessage = this.TryFindResource(string.Format("Err:{0}", key)) as string;
            ErrorTitle = this.TryFindResource(string.Format("Err:{0}Title", key)) as string;

            // Only the title has a fallback; a missing message stays null.
            if (string.IsNullOrEmpty(ErrorTitle))
            {
                ErrorTitle = this.TryFindResource("Err:FailedTitle") as string;
            }

            if (FadeInStoryboard != null)
            {
                FadeInStoryboard.Begin();
            }
        }
        #endregion

        #region Storyboard Events

        private void FadeInStoryboard_Completed(object sender, EventArgs e)
        {
        }
        private void FadeOutStoryboard_Completed(object sender, EventArgs e)
        {

        }
        #endregion

        #region UI Events
        /// <summary>
        /// Handles the Okay button Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Okay_Click(object sender, RoutedEventArgs e)
        {
            // Exits the process at once with the UserQuitStartPanel code rather than hiding the
            // panel.
            Environment.Exit((int)InstallError.UserQuitStartPanel);
        }
        #endregion
    }
}
