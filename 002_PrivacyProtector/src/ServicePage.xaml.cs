/*
 * On load the page fills the licence text and sets the buy and free-item buttons from the licence
 * helper, then builds one button per entry in the main window's notification list. The
 * licence-change subscription is made in Loaded and dropped in Unloaded, so the texts follow
 * licence changes only while the page is shown. The remaining buttons forward to helper menu
 * commands or to the main window's problem-report command.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using PrivacyProtector.classes;
using PrivacyProtector.wizard.classes;
using static Ash_Inet.Ash_Inet2;

namespace PrivacyProtector
{
    /// <summary>
    /// Licence state with buy and registration, the online messages the main window collected, and
    /// the problem report.
    /// </summary>
    public partial class ServicePage : UserControl
    {
        public ServicePage()
        {
            InitializeComponent();
            LicenseTitle.Text = Lang._("PrivacyProtector.ServicePage.License.Title", "Your license");
            BuyButton.Content = Lang._("PrivacyProtector.ServicePage.Buy", "Buy now");
            RegisterButton.Content = Lang._("PrivacyProtector.ServicePage.Register", "Enter license key");
            MessagesTitle.Text = Lang._("PrivacyProtector.ServicePage.Messages.Title", "Messages");
            ReportTitle.Text = Lang._("PrivacyProtector.ServicePage.Report.Title", "Problem report");
            ReportText.Text = Lang._("PrivacyProtector.ServicePage.Report.Text", "Sends us the program's log files, so we can find out what went wrong.");
            ReportButton.Content = Lang._("PrivacyProtector.ServicePage.Report.Button", "Send problem report");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in UserControl_Unloaded; each load subscribes again, then
            // fills the texts once right away.
            AshInetHelper.OnAshInetLicenseChange += updateLicense;
            updateLicense();

            // Loaded can fire again each time the page is shown, so old message buttons are
            // removed first to avoid duplicates.
            MessagesPanel.Children.Clear();
            // A null list counts as no messages.
            int nCount = MainWindow.Instance.NotificationList == null ? 0 : MainWindow.Instance.NotificationList.Count;
            for (int i = 0; i < nCount; i++)
            {
                // The for variable is one variable shared by all handlers; without this copy,
                // every button would pass the final value of i.
                int nIndex = i;
                Button button = new Button { HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 4, 8, 4), Margin = new Thickness(0, 0, 0, 4) };
                // Labels are 1-based and the index is 0-based: i = 0 shows "Message 1" and passes
                // index 0.
                button.Content = Lang._("PrivacyProtector.ServicePage.Message", "Message %NUMBER%").Replace("%NUMBER%", (i + 1).ToString());
                button.Click += (s, args) => AshInetHelper.ExecuteAshInetInAppMessageIndex(nIndex);
                MessagesPanel.Children.Add(button);
            }
            if (nCount == 0)
                MessagesPanel.Children.Add(new TextBlock { Text = Lang._("PrivacyProtector.ServicePage.NoMessages", "There are no new messages.") });
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            AshInetHelper.OnAshInetLicenseChange -= updateLicense;
        }

        /// <summary>
        /// The free item is offered, as the main window counts it, to versions neither VNR nor full.
        /// </summary>
        private void updateLicense()
        {
            // Checked in order: full version, then a trial at or below 0 days, otherwise the days
            // left, e.g. 5 gives "Trial version: 5 days left.".
            if (!AshInetHelper.IsTrial())
                LicenseText.Text = Lang._("PrivacyProtector.ServicePage.License.Full", "You use the full version.");
            else if (AshInetHelper.GetTrialDaysLeft() <= 0)
                LicenseText.Text = Lang._("PrivacyProtector.ServicePage.License.Expired", "Your trial period has expired.");
            else
                LicenseText.Text = Lang._("PrivacyProtector.ServicePage.License.Trial", "Trial version: %DAYS% days left.").Replace("%DAYS%", AshInetHelper.GetTrialDaysLeft().ToString());
            // Any trial, expired or not, keeps the buy button.
            BuyButton.Visibility = AshInetHelper.IsTrial() ? Visibility.Visible : Visibility.Collapsed;

            string sFreeItem = null;
            // The native call returns a pointer to a UTF-16 string; a zero pointer converts to
            // null.
            if (!AshInetHelper.IsVNR() && AshInetHelper.GetVersionFeatures() != AshInetHelper.VersionFeatures.FULL)
                sFreeItem = Marshal.PtrToStringUni(ainet_GetMenuItemsTextByMenuID((int)AinetMenuID.ASH_INET_MENU_ID_OTHER_FREE));
            // A null text collapses the button, so it appears only when the condition above holds
            // and the native call returned a string.
            FreeItemButton.Content = sFreeItem;
            FreeItemButton.Visibility = sFreeItem == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            AshInetHelper.ExecuteAshInetMenuID(AinetMenuID.ASH_INET_MENU_ID_BUY);
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            // Entering a key goes through the helper's versions menu entry; there is no
            // registration menu ID here.
            AshInetHelper.ExecuteAshInetMenuID(AinetMenuID.ASH_INET_MENU_ID_VERSIONS);
        }

        private void FreeItemButton_Click(object sender, RoutedEventArgs e)
        {
            AshInetHelper.ExecuteAshInetMenuID(AinetMenuID.ASH_INET_MENU_ID_OTHER_FREE);
        }

        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.HandleMainCommand(MainCommands.menu_sendProblemReport);
        }
    }
}
