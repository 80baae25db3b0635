/*
 * Plays the Splash storyboard when Run is called and raises PageClosedCallback when it completes,
 * so the caller moves on only after the animation ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DraroRel.Pages
{
    public partial class Splash : Grid
    {
        public static readonly DependencyProperty IsShowingProperty = DependencyProperty.Register("IsShowing", typeof(bool), typeof(Splash), new PropertyMetadata(false));
        public event PageClosedEventHandler PageClosedCallback;
        Storyboard MainStoryboard;

        public bool IsShowing
        {
            get { return (bool)GetValue(IsShowingProperty); }
            set { SetValue(IsShowingProperty, value); }
        }

        public Splash()
        {
            InitializeComponent();
            // Without this storyboard, Run starts no animation, and the completion that raises
            // PageClosedCallback cannot come from it.
            this.MainStoryboard = TryFindResource("Splash") as Storyboard;
        }

        public void Run()
        {
            if (this.MainStoryboard != null)
            {
                this.MainStoryboard.Begin();
            }
        }

        private void Splash_Completed(object sender, EventArgs e)
        {
            this.PageClosedCallback();
        }
    }
}
