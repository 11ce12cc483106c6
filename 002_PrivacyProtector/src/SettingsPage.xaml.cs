using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector
{
    /// <summary>
    /// Whether the weekly reminder to scan the system is scheduled, and the "debuglog" switch the
    /// main window reads at its next start.
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        private const string DEBUGLOG_KEY = "debuglog";

        public SettingsPage()
        {
            InitializeComponent();
            SettingsTitle.Text = Lang._("PrivacyProtector.SettingsPage.Title", "Settings");
            WeeklyScanCheckBox.Content = Lang._("PrivacyProtector.SettingsPage.WeeklyScan", "Remind me every week to scan the system");
            DebugLogCheckBox.Content = Lang._("PrivacyProtector.SettingsPage.DebugLog", "Debug log (takes effect at the next start)");

            WeeklyScanCheckBox.IsChecked = PPApp.Instance.IsWeeklyTaskRegistered;
            DebugLogCheckBox.IsChecked = MainWindow.Instance.LoadBool(DEBUGLOG_KEY, false);
        }

        private void WeeklyScanCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (WeeklyScanCheckBox.IsChecked == true)
                PPApp.Instance.RegisterWeeklyTask();
            else
                PPApp.Instance.RemoveWeeklyTask();
            // Shows whether the scheduler took the change.
            WeeklyScanCheckBox.IsChecked = PPApp.Instance.IsWeeklyTaskRegistered;
        }

        private void DebugLogCheckBox_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.StoreBool(DEBUGLOG_KEY, DebugLogCheckBox.IsChecked);
        }
    }
}
