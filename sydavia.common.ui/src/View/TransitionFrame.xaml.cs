/*
 * Animates page changes in a Frame by intercepting each navigation. The first request is cancelled
 * and an exit storyboard plays; when it completes, the same request is replayed and an entry
 * storyboard plays. _navigationArgs carries the cancelled request to the completion handler (a
 * request made while the exit storyboard plays takes its place, and _hiding keeps a second
 * storyboard from starting), and _preventAnimation lets the replayed navigation through without a
 * second exit animation.
 * Storyboards are found in the frame's Resources under the transition name plus Out or In, for
 * example SlideAndFadeOut and SlideAndFadeIn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace sydavia.common.ui.View
{
    public partial class TransitionFrame : Frame
    {
        /// <summary>
        /// Defaults to SlideAndFade, so a frame animates unless it is set to None.
        /// </summary>
        public static readonly DependencyProperty TransitionTypeProperty =
            DependencyProperty.Register("TransitionType", typeof(TransitionType), typeof(TransitionFrame),
                new PropertyMetadata(TransitionType.SlideAndFade));

        private NavigatingCancelEventArgs _navigationArgs;
        private bool _preventAnimation;
        private bool _hiding;

        public TransitionFrame()
        {
            // Hides the frame's built-in back and forward bar.
            NavigationUIVisibility = NavigationUIVisibility.Hidden;
            Navigating += OnNavigating;
            InitializeComponent();
        }

        public TransitionType TransitionType
        {
            get => (TransitionType)GetValue(TransitionTypeProperty);
            set => SetValue(TransitionTypeProperty, value);
        }

        private void OnNavigating(object sender,
            NavigatingCancelEventArgs navigatingCancelEventArgs)
        {
            if (TransitionType == TransitionType.None)
            {
                return;
            }

            // An empty frame has nothing to hide, so the first navigation into it is not animated.
            if (Content != null && !_preventAnimation)
            {
                _navigationArgs = navigatingCancelEventArgs;
                // With no exit storyboard, the request is not cancelled and navigation proceeds at
                // once.
                if (!(Resources[$"{TransitionType}Out"] is Storyboard hideControlStoryBoard))
                {
                    return;
                }

                navigatingCancelEventArgs.Cancel = true;
                if (_hiding)
                {
                    return;
                }

                _hiding = true;
                // Cloning gives each run its own storyboard, so Completed handlers do not pile up
                // on the shared resource.
                var story = hideControlStoryBoard.Clone();
                story.Completed += HideControlCompleted;
                BeginStoryboard(story);
            }

            // The flag is cleared after every pass, so only the one replayed navigation skips the
            // exit animation.
            _preventAnimation = false;
        }

        private void HideControlCompleted(object sender, EventArgs e)
        {
            _hiding = false;
            if (TransitionType == TransitionType.None)
            {
                return;
            }

            // Set before the navigation call below, because that call raises Navigating again and
            // OnNavigating must let it through.
            _preventAnimation = true;

            // The original request is repeated by its mode. A new navigation goes to its Uri when
            // it has one, or else to its content object.
            switch (_navigationArgs.NavigationMode)
            {
                case NavigationMode.New:
                    if (_navigationArgs.Uri is null)
                    {
                        Navigate(_navigationArgs.Content);
                    }
                    else
                    {
                        Navigate(_navigationArgs.Uri);
                    }

                    break;
                case NavigationMode.Back:
                    GoBack();
                    break;
                case NavigationMode.Forward:
                    GoForward();
                    break;
                case NavigationMode.Refresh:
                    Refresh();
                    break;
            }

            if (!(Resources[$"{TransitionType}In"] is Storyboard showcontrolStoryboard))
            {
                return;
            }

            BeginStoryboard(showcontrolStoryboard.Clone());
        }
    }
}
