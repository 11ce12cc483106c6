/*
 * Wizard page where the user chooses how an archive is protected: a typed password, a password
 * file, or a security key found on a USB drive. The page and its XAML bindings share one
 * EncryptionData object. Typed passwords are copied into that object on leave and written back
 * into the boxes on re-entry. CanLeavePage validates the chosen kind before the wizard moves
 * forward, and every input change reruns the strength meter. Between OnEntered and OnLeave the
 * page listens for USB changes so it can track the first security key drive.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;
using Common;

namespace PrivacyProtector
{
    public partial class PasswordAndOptionsPage : UserControl, IWizardPage
    {
        /// <summary>
        /// Shared with the DataContext, so the bindings and this code read and write the same
        /// password type, paths and visibility flag.
        /// </summary>
        private EncryptionData m_data;

        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public PasswordAndOptionsPage(EncryptionData data)
        {
            m_data = data;
            InitializeComponent();
            // Set after InitializeComponent so the bindings declared in XAML resolve against this
            // data.
            this.DataContext = data;
            // The meter starts empty until OnEntered or an input change computes a real strength.
            passwordStrengthControl.SetStrength(PPEncoderObject.PassStrength.ppsNone);
            Loaded +=new RoutedEventHandler(PasswordAndOptionsPage_Loaded);
        }

        private void PasswordAndOptionsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The security key option is offered only when the app's secure-delete feature flag is
            // non-zero; the radio button is hidden or shown together with its panel.
            securityKeyStackPanel.Visibility = PPApp.Instance.Features.bEnableSecureDelete!=0 ? Visibility.Visible : Visibility.Collapsed;
            securityKeyRadioButton.Visibility = securityKeyStackPanel.Visibility;
        }

        /// <summary>
        /// Returns false, after telling the user, when the key file would be deleted together with
        /// the originals. Null or no deletion passes at once. Paths are compared in lower case, so
        /// "E:\Key.bin" matches "e:\key.bin".
        /// </summary>
        private bool CheckForFileInEraseList(Peru.Uri uri)
        {
            if (uri == null)
                return true;

            if (!m_data.DeleteOriginalFiles)
                return true;

            string sKeyFile = Peru.Pathes.UriToNativePath(uri).ToLower();
            List<Peru.Uri> aInputFileList = m_data.GetOutputFileListOk();
            foreach (Peru.Uri f in aInputFileList)
            {                
                string sTmp = Peru.Pathes.UriToNativePath(f);
                if (sKeyFile.CompareTo(sTmp.ToLower()) == 0)
                {
                    string s = Lang._("PrivacyProtector.Password.Error.KeyfileWillBeDeleted.Text", "Your security key is part of the archive and is marked for deletion.\nPlease remove the security key from the selection or use another security key.");
                    string sCaption = Lang._("PrivacyProtector.Password.Error.KeyfileWillBeDeleted.Caption", "Keyfile will be deleted");
                    MainWindow.Instance.ShowMessage(s, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Going back saves defaults without checks, so the user is never stuck on an invalid
        /// entry. Going forward, only the branch for the current password type is checked, and the
        /// first failing check shows its message and blocks.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            if (!nextPage)
            {
                m_data.StoreDefaultValues();
                return true;
            }
            log.Info("passwordandoptionspage - used passwordtype: "+m_data.PasswordType);
            if (m_data.PasswordType == PPEncoderObject.PassType.ptString)
            {
                string sPw;
                // The text box holds the password while it is shown, and the password box holds it
                // while it is masked.
                if (m_data.IsPasswordVisible)
                    sPw = Password3.Text;
                else
                    sPw = Password1.Password;

                // Check for empty Password
                if (sPw.Length == 0)
                {
                    string s1 = Lang._("PrivacyProtector.Password.Error.Empty.Text", "Please enter a password.");
                    string sCaption1 = Lang._("PrivacyProtector.Password.Error.Empty.Caption", "No password");
                    MainWindow.Instance.ShowMessage(s1, sCaption1, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                // Check for at least 6 letter
                if (sPw.Length < 6)
                {
                    string s1 = Lang._("PrivacyProtector.Password.Error.TooShort.Text", "For safety reasons, the password must be at least 6 characters long.");
                    string sCaption1 = Lang._("PrivacyProtector.Password.Error.TooShort.Caption", "Password too short");
                    MainWindow.Instance.ShowMessage(s1, sCaption1, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                // Check, if passwords are the same
                if (m_data.IsPasswordVisible==false && Password1.Password != Password2.Password)
                {
                    string s2 = Lang._("PrivacyProtector.Password.Error.Different.Text", "You entered two different passwords. Please make sure that you enter the same password twice in exactly the same way.");
                    string sCaption2 = Lang._("PrivacyProtector.Password.Error.Different.Caption", "Passwords different");
                    MainWindow.Instance.ShowMessage(s2, sCaption2, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            else if (m_data.PasswordType == PPEncoderObject.PassType.ptUri)
            {
                // A file counts as valid only if its path string is non-empty and the file exists
                // at its URI.
                if (m_data.PasswordFileString == null || m_data.PasswordFileString.Length == 0 || !Peru.System.FileExists(m_data.PasswordFileUri))
                {
                    string s = Lang._("PrivacyProtector.Password.Error.NoFile.Text", "Please select a valid password file.");
                    string sCaption = Lang._("PrivacyProtector.Password.Error.NoFile.Caption", "No file selected");
                    MainWindow.Instance.ShowMessage(s, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                // The size is checked against 1000 bytes, so a 999-byte file is rejected and a
                // 1000-byte file passes.
                if (Peru.System.GetFileSize(m_data.PasswordFileUri)<1000)
                {
                    string s = Lang._("PrivacyProtector.Password.Error.FileTooShort.Text", "For safety reasons, the password file must have at least a file size of 1 kB");
                    string sCaption = Lang._("PrivacyProtector.Password.Error.FileTooShort.Caption", "Password too short");
                    MainWindow.Instance.ShowMessage(s, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                if (!CheckForFileInEraseList(m_data.PasswordFileUri))
                    return false;
            }
            else
            {
                if (m_data.PasswordDriveString == null || m_data.PasswordDriveString.Length == 0 || !Peru.System.FileExists(m_data.PasswordDriveUri))
                {
                    string s = Lang._("PrivacyProtector.Password.Error.NoDrive.Text", "Please attach a valid security key.");
                    string sCaption = Lang._("PrivacyProtector.Password.Error.NoDrive.Caption", "No security key found");
                    MainWindow.Instance.ShowMessage(s, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                if (!CheckForFileInEraseList(m_data.PasswordDriveUri))
                    return false;
            }
            // Defaults are only stored once every check for the chosen type has passed.
            m_data.StoreDefaultValues();
            return true;
        }

        public string HelpTopic
        {
            get { return Globals.HelpIDPasswordAndOptionsPage; }
        }

        public IWizardPage Prev
        {
            get;
            set;
        }

        public IWizardPage Next
        {
            get;
            set;
        }

        public void OnEnter(bool nextPage)
        {
            // Updates the step indicator with this page's position and description, both taken
            // from the shared data.
            stepControl.setStep(m_data.PasswordPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.PasswordPageDescription;	
        }

        public void OnEntered(bool nextPage)
        {
            if (nextPage)
            {
                // Write saved password back
                // unfortunatedly this is neccessary 'couse the password-Control is not really a 2-way-binding
                Password1.Password = " ";
                Password1.Password = m_data.PasswordString;
                // The confirmation box is always cleared, so a masked password must be retyped
                // before the page can be left forward.
                Password2.Password = "";
                Password3.Text = m_data.PasswordString;
                SelectedFolder.Text = "";
            }

            // Refreshed on every entry, forward or back, so the meter matches the restored inputs.
            UpdateStrengthControl();

            var m_usbManager = MainWindow.Instance.GetUsbmanger();
            if (m_usbManager != null)
            {
                // The handler is only subscribed when the security key panel is shown; OnLeave
                // removes it again, and removing a handler that was never added does nothing.
                if (securityKeyStackPanel.Visibility == Visibility.Visible)
                {
                    var sFirstDrive = m_usbManager.GetFirstPasswordDriveLetter();
                    UpdateDriveLabel(sFirstDrive);
                    m_usbManager.UsbStateChangedEventFirstDrive += UsbDriveChangedFirstDrive;
                }
            }
        }

        public void OnLeave(bool nextPage)
        {
            // Unsubscribing first stops drive changes from writing to the data after the page is
            // gone.
            var m_usbManager = MainWindow.Instance.GetUsbmanger();
            if (m_usbManager != null)
                m_usbManager.UsbStateChangedEventFirstDrive -= UsbDriveChangedFirstDrive;

            // Only a typed password is saved back; for file and drive types the bound paths are
            // already in the data.
            if (m_data.PasswordType == PPEncoderObject.PassType.ptString)
            {
                if (m_data.IsPasswordVisible)
                    m_data.PasswordString = Password3.Text;
                else
                    m_data.PasswordString = Password1.Password;
            }
            // Visibility is reset on leave, so the password is masked again when the page is
            // re-entered; a shown password is copied into the hidden boxes first, as hiding it
            // with the checkbox does.
            if (m_data.IsPasswordVisible)
            {
                Password1.Password = Password3.Text;
                Password2.Password = Password3.Text;
            }
            m_data.IsPasswordVisible = false;		
        }

        private void UpdateDriveLabel(string sDriveLetter)
        {
            // An empty letter means no key drive, and the label changes while the stored drive
            // path is left as it was.
            if (sDriveLetter.Length == 0)
            {
                DriveDetectionLabel.Content = Lang._("PrivacyProtector.PasswordAndOptionsPage.NoPasswordDrive", "No security key detected");
                UpdateStrengthControl();
                return;
            }

            String sFormat = Lang._("PrivacyProtector.PasswordAndOptionsPage.PasswordDriveDetected", "Found security key on %DRIVELETTER%");
            // The placeholder in the localized text is replaced by the letter passed in.
            sFormat = sFormat.Replace("%DRIVELETTER%", sDriveLetter);
            DriveDetectionLabel.Content = sFormat;
            m_data.PasswordDriveString = MainWindow.Instance.GetUsbmanger().GetPasswordPathFromDriveLetter( sDriveLetter );
            // Finding a drive also switches the data to the drive type.
            m_data.PasswordIsDriveType = true;
            UpdateStrengthControl();
        }

        private void UsbDriveChangedFirstDrive(String sDriveLetter)
        {
            // The USB event may arrive off the UI thread, so the label update is run synchronously
            // through the page's dispatcher.
            this.Dispatcher.Invoke((Action)delegate()
                                                {
                                                    UpdateDriveLabel(sDriveLetter);
                                                });
        }

        /// <summary>
        /// Rates whichever input the current password type uses. Any exception from the rating
        /// falls back to an empty meter instead of escaping into the event handler.
        /// </summary>
        private void UpdateStrengthControl()
        {
            try
            {
                Interop.classes.PPEncoderObject.PassStrength strength ;
                if (m_data.PasswordType == PPEncoderObject.PassType.ptString)
                {
                    string s;
                    if (m_data.IsPasswordVisible )
                        s = Password3.Text;
                    else
                        s = Password1.Password;

                    strength = PPApp.Instance.GetPasswordStrength(s, PPEncoderObject.PassType.ptString);
                    passwordStrengthControl.SetStrength(strength);
                }
                else if (m_data.PasswordType == PPEncoderObject.PassType.ptUri)
                {
                    strength = PPApp.Instance.GetPasswordStrength(m_data.PasswordFileString, PPEncoderObject.PassType.ptUri);
                    passwordStrengthControl.SetStrength(strength);
                }
                else
                {
                    strength = PPApp.Instance.GetPasswordStrength(m_data.PasswordDriveString, PPEncoderObject.PassType.ptDrive);
                    passwordStrengthControl.SetStrength(strength);
                }
            }
            catch (Exception)
            {
                passwordStrengthControl.SetStrength(PPEncoderObject.PassStrength.ppsNone);
            }

        }

        /// <summary>
        /// Only the first masked box drives the meter; changes to the confirmation box do not.
        /// </summary>
        private void Password1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateStrengthControl();
        }


        private void SelectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // The file chooser allows every file type; the chosen path is only stored if it passes
            // the same existence and 1000-byte checks that CanLeavePage applies.
            string sPath = MainWindow.Instance.HandleSelectFile("(*.*)|*.*", Globals.OPENFILE_PASSWORDANDOPTIONS_FILE);
            if( sPath == null || sPath.Length == 0 || !Peru.System.FileExists(Peru.Pathes.NativePathToUri(sPath)) )
            {
                string s = Lang._("PrivacyProtector.Password.Error.NoFile.Text", "Please select a valid password file.");
                string sCaption = Lang._("PrivacyProtector.Password.Error.NoFile.Caption", "No file selected");
                MainWindow.Instance.ShowMessage(s, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                UpdateStrengthControl();
                // On a rejected choice, the earlier password file, if there was one, is kept.
                return;
            }
                
            if (Peru.System.GetFileSize(Peru.Pathes.NativePathToUri(sPath)) < 1000)
            {
                string s = Lang._("PrivacyProtector.Password.Error.FileTooShort.Text", "For safety reasons, the password file must have at least a file size of 1 kB");
                string sCaption = Lang._("PrivacyProtector.Password.Error.FileTooShort.Caption", "Password too short");
                MainWindow.Instance.ShowMessage(s, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                UpdateStrengthControl();
                return;
            }
            m_data.PasswordFileString = sPath;
            UpdateStrengthControl();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            UpdateStrengthControl();
        }

        /// <summary>
        /// Keeps both views of the password in step when the visibility checkbox is clicked.
        /// Showing copies the masked value into the text box, and hiding copies the text into both
        /// masked boxes, so the confirmation matches.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (m_data.IsPasswordVisible)
            {
                Password3.Text = Password1.Password;
            }
            else
            {
                Password1.Password = Password3.Text;
                Password2.Password = Password3.Text;
            }
        }

        private void Password3_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateStrengthControl();
        }
    }
}
