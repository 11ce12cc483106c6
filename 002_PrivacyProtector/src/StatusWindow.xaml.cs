/*
 * Shows progress for a running operation and lets the user ask for an abort. It cross-fades
 * preview images, and it shows the current file name and a progress bar. Every setter runs through
 * Dispatcher.Invoke, so worker threads can call them, and each call blocks until the UI thread
 * applies the change. AbortClick passes the button press on to whoever subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PrivacyProtector
{
    public partial class StatusWindow : Window
    {
        Storyboard fadeAnimation;

        public StatusWindow()
        {
            InitializeComponent();

            // The storyboard is taken from the window's resources once, and its Completed handler
            // is attached only here.
            fadeAnimation = (Storyboard)this.Resources["ImageFadeAnimation"];
            fadeAnimation.Completed += fadeAnimation_Completed;
        }

        /// <summary>
        /// Promotes the faded-in image to the base image and hides the fade layer, so the next
        /// SetImage fades from the current picture.
        /// </summary>
        void fadeAnimation_Completed(object sender, EventArgs e)
        {
            PreviewImage.Opacity = 1.0;
            PreviewImage.Source = PreviewImageFade.Source;
            PreviewImageFade.Opacity = 0.0;
        }

        public void SetImage(ImageSource image)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                PreviewImageFade.Source = image;
                this.BeginStoryboard(fadeAnimation);
            }));
        }

        public String CurrentFilename
        {
            set
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    CurrentFilenameLabel.Content = value;
                }));
            }
        }

        public double Position
        {
            set
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    Progress.Value = value;
                }));
            }
        }

        /// <summary>
        /// The progress bar coerces its value into its range, so a Position set above the current
        /// maximum is clamped until MaxPosition is raised.
        /// </summary>
        public double MaxPosition
        {
            set
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    Progress.Maximum = value;
                }));
            }
        }

        public event EventHandler AbortClick;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled only if a handler received the abort; with no subscriber it
            // stays clickable.
            if (AbortClick != null)
            {
                AbortClick(this, EventArgs.Empty);
                ((Button)sender).IsEnabled = false;
            }
        }
    }
}
