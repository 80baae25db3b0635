/*
 * Error page of the installer UI. Run looks up a localized message and title from resources by
 * key, falling back to a generic failure title, and starts the fade-in animation. Its dependency
 * properties back the XAML bindings, and the Okay button ends the whole process with the success
 * exit code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BrariVo.Pages
{
    /// <summary>
    /// Interaction logic for Error.xaml
    /// </summary>
    public partial class Error : Grid
    {
        /***************************************/
        /***       XAML BOUND DEPENDENCIES   ***/
        /***************************************/
        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register("IsShowing", typeof(bool), typeof(Error), new PropertyMetadata(false));
        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register("ErrorMessage", typeof(string), typeof(Error), new PropertyMetadata(""));
        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty ErrorTitleProperty = DependencyProperty.Register("ErrorTitle", typeof(string), typeof(Error), new PropertyMetadata(""));
        public string ErrorTitle
        {
            get { return (string)GetValue(ErrorTitleProperty); }
            set { SetValue(ErrorTitleProperty, value); }
        }

        private Storyboard FadeInStoryboard, FadeOutStoryboard;

        public Error()
        {
            InitializeComponent();

            // The XAML bindings to IsShowing, ErrorMessage and ErrorTitle resolve against this
            // control's own dependency properties.
            DataContext = this;

            // TryFindResource yields null when a storyboard is not defined, so Run checks for null
            // before starting it.
            FadeInStoryboard = this.TryFindResource("FadeInStoryboard") as Storyboard;
            FadeOutStoryboard = this.TryFindResource("FadeOutStoryboard") as Storyboard;
        }

        public void Run(string key)
        {
            // For key "Disk" this reads resources "Err:Disk" and "Err:DiskTitle"; a missing
            // resource or one that is not a string becomes null.
            ErrorMessage = TryFindResource(String.Format("Err:{0}", key)) as string;
            ErrorTitle = TryFindResource(String.Format("Err:{0}Title", key)) as string;

            // A null or empty title falls back to "Err:FailedTitle", but a missing message is left
            // as null.
            if (String.IsNullOrEmpty(ErrorTitle))
            {
                ErrorTitle = TryFindResource("Err:FailedTitle") as string;
            }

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

        private void btn_Okay_Click(object sender, RoutedEventArgs e)
        {
            // Ends the entire process, not just this page, so nothing after the click runs.
            Environment.Exit((int)ExitCodes.Success);
        }
    }
}
