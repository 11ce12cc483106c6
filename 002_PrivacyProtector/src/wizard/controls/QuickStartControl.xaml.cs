using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using PrivacyProtector.classes;

namespace PrivacyProtector.wizard.controls
{
    /// <summary>
    /// The start page's offer to create a security key, a USB drive that unlocks encrypted files
    /// in place of a password.
    /// </summary>
    public partial class QuickStartControl : UserControl
    {
        public QuickStartControl()
        {
            InitializeComponent();
            InfoText.Text = Lang._("PrivacyProtector.QuickStart.SecurityKey.Text", "Use a USB drive as your security key: files encrypted with it open only while the drive is attached.");
            CreateKeyButton.Content = Lang._("PrivacyProtector.QuickStart.SecurityKey.Button", "Create security key");
        }

        private void CreateKeyButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.HandleMainCommand(MainCommands.menu_createpwdisc);
        }
    }
}
