using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace PrivacyProtector
{
    /// <summary>
    /// Shows that a job is running; once it has stopped, whether it failed.
    /// </summary>
    public partial class Progress : UserControl
    {
        public Progress()
        {
            InitializeComponent();
            FailLabel.Text = Lang._("PrivacyProtector.Progress.Failed", "The process did not finish successfully.");
        }

        /// <summary>
        /// bFail is shown only once the progress is hidden.
        /// </summary>
        public void ShowProgress(bool bProgressVisible, bool bFail)
        {
            WorkingBar.IsIndeterminate = bProgressVisible;
            WorkingBar.Visibility = bProgressVisible ? Visibility.Visible : Visibility.Collapsed;
            FailLabel.Visibility = !bProgressVisible && bFail ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
