/*
 * Runs the wizard page where the user supplies the decryption secret as a typed password, a
 * password file or a security key on a USB drive, all kept in the shared DecryptionData that the
 * XAML binds to. OnEnter resets the inputs, OnEntered shows the current key drive and subscribes
 * to USB drive changes, and OnLeave unsubscribes and copies the typed password into the data.
 * CanLeavePage checks the input that matches PasswordType before the wizard may move forward. If
 * the page is shown before it has loaded, setting HandleEnterEventsOnLoading makes the Loaded
 * handler run the enter and entered steps itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Ash_Lang2.Interop;

using Common.Logging.Interfaces;
using Common.Logging.Classes;
using PrivacyProtector.wizard.classes;

using Common;

using PrivacyProtector.classes;

using Peru;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector
{
    public partial class DecryptionPasswordPage : System.Windows.Controls.UserControl, Common.IWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The same object is the DataContext, so bound controls and this code read and write one
        /// DecryptionData instance.
        /// </summary>
        private PrivacyProtector.wizard.classes.DecryptionData m_data;

        /// <summary>
        /// When true, the next Loaded event runs HandleEnterEvents and HandleEnteredEvents once and
        /// then clears this flag.
        /// </summary>
        private bool m_bHandleEnterEventsOnLoading;

        public DecryptionPasswordPage(PrivacyProtector.wizard.classes.DecryptionData data)
        {
            m_data = data;
            m_bHandleEnterEventsOnLoading = false;
            InitializeComponent();
            DataContext = data;
            this.Loaded += new RoutedEventHandler(DecryptionPasswordPage_Loaded);
        }

        void DecryptionPasswordPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The security key choice and its panel are shown only when the feature value is
            // nonzero; the panel simply copies the radio button's visibility.
            rbSecurityKey.Visibility = PPApp.Instance.Features.bEnableSecurityKey != 0 ? Visibility.Visible : Visibility.Collapsed;
            SecurityKeyStackPanel.Visibility = rbSecurityKey.Visibility;

            if (m_bHandleEnterEventsOnLoading)
            {
                // The flag is cleared first, so a later Loaded event, which WPF can raise again
                // when the control re-enters the tree, does not repeat the steps.
                m_bHandleEnterEventsOnLoading = false;
                HandleEnterEvents();
                HandleEnteredEvents();
            }
        }

        public bool HandleEnterEventsOnLoading
        {
            set { m_bHandleEnterEventsOnLoading = value; }
        }

        #region Common.IWizardPage Member

        /// <summary>
        /// Going back always succeeds after storing defaults. Going forward checks the input for
        /// the current PasswordType, and on failure shows an error and returns false, so the page
        /// stays.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            if (nextPage == false)
            {
                m_data.StoreDefaultValues();
                return true;
            }
            log.Info("DecryptionPasswordPage - canleave - passwordtype: " + m_data.PasswordType);

            if (m_data.PasswordType == PrivacyProtector.Interop.classes.PPEncoderObject.PassType.ptString)
            {
                //passwort gesetzt?
                string password = m_data.IsPasswordVisible == true ? Password3.Text : Password.Password;

                // Only an empty string is rejected; a password of spaces passes.
                if (password.Length == 0)
                {
                    String localizedMessage = Lang._("PrivacyProtector.Password.Error.Empty.Text",
                        "Please enter a password.");

                    String caption = Lang._("PrivacyProtector.Password.Error.Empty.Caption",
                        "No password");

                    MainWindow.Instance.ShowMessage(localizedMessage,
                         caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else if (m_data.PasswordType == PrivacyProtector.Interop.classes.PPEncoderObject.PassType.ptUri)
            {
                //datei gesetzt?
                if (m_data.PasswordFileString == null || m_data.PasswordFileString.Length == 0 ||
                    Peru.System.FileExists(m_data.PasswordFileUri) == false)
                {
                    // Reached when PasswordFileString is null or empty, or when no file exists at
                    // PasswordFileUri.
                    String localizedMessage = Lang._("PrivacyProtector.Password.Error.NoFile.Text",
                        "Please select a valid password file.");

                    String caption = Lang._("PrivacyProtector.Password.Error.NoFile.Caption",
                        "No file selected");

                    MainWindow.Instance.ShowMessage(localizedMessage,
                         caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else
            {
                //drive gesetzt?
                if (m_data.PasswordDriveString == null || m_data.PasswordDriveString.Length == 0 ||
                    Peru.System.FileExists(m_data.PasswordDriveUri) == false)
                {
                    // Any type other than ptString and ptUri is treated as a security key: its
                    // path must be set and must exist.
                    String localizedMessage = Lang._("PrivacyProtector.Password.Error.NoDrive.Text",
                        "Please attach a valid security key.");

                    String caption = Lang._("PrivacyProtector.Password.Error.NoDrive.Caption",
                        "No security key found");

                    MainWindow.Instance.ShowMessage(localizedMessage,
                         caption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            // Defaults are stored only after the check for the chosen type has passed.
            m_data.StoreDefaultValues();
            return true;
        }

        public string HelpTopic
        {
            get { return Globals.HelpIDDecryptionPasswordPage; }
        }

        public Common.IWizardPage Next
        {
            get;
            set;
        }

        /// <summary>
        /// Clears both password controls and the file label on each entry, so input from an earlier
        /// visit never carries over.
        /// </summary>
        private void HandleEnterEvents()
        {
            stepControl.setStep(m_data.PasswordPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.PasswordPageDescription;

            Password.Password = "";
            Password3.Text = "";

            SelectedFolder.Text = "";


        }

        public void OnEnter(bool nextPage)
        {
            HandleEnterEvents();
        }

        /// <summary>
        /// Shows the drive that holds the key now and then follows changes; OnLeave removes the
        /// same handler, so each OnEntered needs a matching OnLeave or the handler is attached
        /// twice.
        /// </summary>
        private void HandleEnteredEvents()
        {
            UsbManager usbManager = MainWindow.Instance.GetUsbmanger();

            if (usbManager != null)
            {
                String sFirstDriveLetter = usbManager.GetFirstPasswordDriveLetter();
                UpdateDriveLabel(sFirstDriveLetter);

                usbManager.UsbStateChangedEventFirstDrive += new UsbManager.UsbStateChangedEventHandlerFirstDrive(UsbDriveChangedFirstDrive);
            }
        }

        public void OnEntered(bool nextPage)
        {
            HandleEnteredEvents();
        }

        /// <summary>
        /// Order matters: stop USB updates, take the password from whichever control is shown, and
        /// then reset IsPasswordVisible so the next visit starts masked.
        /// </summary>
        public void OnLeave(bool nextPage)
        {
            UsbManager usbManager = MainWindow.Instance.GetUsbmanger();

            if (usbManager != null)
            {
                usbManager.UsbStateChangedEventFirstDrive -= new UsbManager.UsbStateChangedEventHandlerFirstDrive(UsbDriveChangedFirstDrive);
            }

            if (m_data.PasswordType == PrivacyProtector.Interop.classes.PPEncoderObject.PassType.ptString)
            {
                if (m_data.IsPasswordVisible == true)
                {
                    m_data.PasswordString = Password3.Text;
                }
                else
                {
                    m_data.PasswordString = Password.Password;
                }
            }
            m_data.IsPasswordVisible = false;

        }

        /// <summary>
        /// An empty letter only changes the label and leaves the data alone. With "E:", for
        /// example, the label reads "Found security key on E:" and PasswordDriveString is set to
        /// the path the USB manager gives for E:.
        /// </summary>
        private void UpdateDriveLabel(String sDriveLetter)
        {
            if (sDriveLetter.Length == 0)
            {
                DriveDetectionLabel.Content = Lang._("PrivacyProtector.PasswordAndOptionsPage.NoPasswordDrive", "No security key detected");
            }
            else
            {
                string sLabel = Lang._("PrivacyProtector.PasswordAndOptionsPage.PasswordDriveDetected", "Found security key on %DRIVELETTER%");
                sLabel = sLabel.Replace("%DRIVELETTER%", sDriveLetter);

                DriveDetectionLabel.Content = sLabel;

                // The path follows the key to its current drive letter.
                m_data.PasswordDriveString = MainWindow.Instance.GetUsbmanger().GetPasswordPathFromDriveLetter(sDriveLetter);
                //if password isn't already driveletter flag it
                if (m_data.PasswordIsDriveType == false)
                {
                    m_data.PasswordIsDriveType = true;
                }
            }
        }

        private void UsbDriveChangedFirstDrive(String sDriveLetter)
        {
            // Invoke runs the update on the page's dispatcher thread and blocks the caller until
            // it is done, because the label and the bound data belong to that thread.
            this.Dispatcher.Invoke(new Action(delegate()
            {
                UpdateDriveLabel(sDriveLetter);
            }));

        }

        private void ButtonSelectFile_Click(object sender, RoutedEventArgs e)
        {
            // Whatever HandleSelectFile returns is stored as-is; CanLeavePage later rejects a null
            // or empty value.
            m_data.PasswordFileString = MainWindow.Instance.HandleSelectFile("(*.*)|*.*",
                Globals.OPENFILE_DECRYPT_FILE);

            // Picking a file clears any typed password and switches the type to ptUri. A later
            // keystroke switches it back to ptString through Password_PasswordChanged.
            Password.Password = "";
            m_data.PasswordType = PrivacyProtector.Interop.classes.PPEncoderObject.PassType.ptUri;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {

            // Copies the password into the control that IsPasswordVisible now selects: the plain
            // text box when visible, the masked box otherwise.
            if (m_data.IsPasswordVisible == true)
            {
                Password3.Text = Password.Password;
            }
            else
            {
                Password.Password = Password3.Text;
            }
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any edit of the masked box makes the typed password the active type;
            // ButtonSelectFile_Click assigns ptUri after clearing the box, so the file type is
            // what stays set.
            m_data.PasswordType = PrivacyProtector.Interop.classes.PPEncoderObject.PassType.ptString;
        }

        #endregion

        #region IWizardPage Member

        public Common.IWizardPage Prev
        {
            get;
            set;
        }

        #endregion
    }

}
