using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Ash_Lang2.Interop;
using PrivacyProtector.classes;

namespace PrivacyProtector
{
    /// <summary>
    /// The main menu: one button per main command. The button of the command being shown is
    /// marked and locked against a second click; the others are released.
    /// </summary>
    public class toolMenu : UserControl
    {
        private StackPanel m_Panel = new StackPanel { Orientation = Orientation.Horizontal };
        private Dictionary<MainCommands, ToggleButton> m_aButtons = new Dictionary<MainCommands, ToggleButton>();
        private Dictionary<string, TextBlock> m_aBadges = new Dictionary<string, TextBlock>();
        private Dictionary<string, int> m_aNotifications = new Dictionary<string, int>();
        private MainCommands m_ActiveCommand = MainCommands.none;

        public toolMenu()
        {
            AddButton(MainCommands.menu_encrypt, "toolMenu_Encrypt", Lang._("PrivacyProtector.toolMenu.Encrypt", "Encrypt"));
            AddButton(MainCommands.menu_encrypttodisc, "toolMenu_EncryptToDisc", Lang._("PrivacyProtector.toolMenu.EncryptToDisc", "Encrypt to disc"));
            AddButton(MainCommands.menu_encryptmail, "toolMenu_EncryptMail", Lang._("PrivacyProtector.toolMenu.EncryptMail", "Encrypt and mail"));
            AddButton(MainCommands.menu_decrypt, "toolMenu_Decrypt", Lang._("PrivacyProtector.toolMenu.Decrypt", "Decrypt"));
            AddButton(MainCommands.menu_deletefile, "toolMenu_DeleteFile", Lang._("PrivacyProtector.toolMenu.DeleteFile", "Delete securely"));
            AddButton(MainCommands.menu_createpwdisc, "toolMenu_CreatePwDisc", Lang._("PrivacyProtector.toolMenu.CreatePwDisc", "Security key"));
            AddButton(MainCommands.menu_cleansystem, "toolMenu_CleanSystem", Lang._("PrivacyProtector.toolMenu.CleanSystem", "Scan system"));
            AddButton(MainCommands.menu_service, "toolMenu_Service", Lang._("PrivacyProtector.toolMenu.Service", "Service"));
            AddButton(MainCommands.menu_settings, "toolMenu_Settings", Lang._("PrivacyProtector.toolMenu.Settings", "Settings"));
            Content = m_Panel;
        }

        /// <summary>
        /// The button's IsEnabled follows the main window's command data; MainWindow.Instance is
        /// set before its XAML builds this control.
        /// </summary>
        private void AddButton(MainCommands command, string sId, string sText)
        {
            TextBlock badge = new TextBlock { Background = Brushes.Red, Foreground = Brushes.White, Padding = new Thickness(4, 0, 4, 0), Margin = new Thickness(4, 0, 0, 0), Visibility = Visibility.Collapsed };
            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(new TextBlock { Text = sText });
            content.Children.Add(badge);

            ToggleButton button = new ToggleButton { Name = sId, Content = content, Margin = new Thickness(2), Padding = new Thickness(8, 4, 8, 4) };
            button.Click += (sender, e) => {
                MainWindow.Instance.HandleMainCommand(command);
                // A command the trial gate refused leaves the previous marking.
                ReleaseAndLockControls(m_ActiveCommand);
            };
            button.SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(command));

            m_aButtons[command] = button;
            m_aBadges[sId] = badge;
            m_Panel.Children.Add(button);
        }

        /// <summary>
        /// Counts one more notification on the button with that id and shows the count on it.
        /// </summary>
        public void IncNotification(string sId)
        {
            TextBlock badge;
            if (!m_aBadges.TryGetValue(sId, out badge))
                return;
            int nCount;
            m_aNotifications.TryGetValue(sId, out nCount);
            m_aNotifications[sId] = ++nCount;
            badge.Text = nCount.ToString();
            badge.Visibility = Visibility.Visible;
        }

        public void EnableControls()
        {
            m_Panel.IsEnabled = true;
        }

        public void DisableControls()
        {
            m_Panel.IsEnabled = false;
        }

        /// <summary>
        /// Marks and locks the command's button and releases all others. The problem report shows
        /// no page of its own, so it leaves the marking as it is.
        /// </summary>
        public void ReleaseAndLockControls(MainCommands command)
        {
            if (command == MainCommands.menu_sendProblemReport)
                command = m_ActiveCommand;
            m_ActiveCommand = command;
            foreach (KeyValuePair<MainCommands, ToggleButton> entry in m_aButtons)
            {
                bool bActive = entry.Key == command;
                entry.Value.IsChecked = bActive;
                entry.Value.IsHitTestVisible = !bActive;
            }
        }
    }
}
