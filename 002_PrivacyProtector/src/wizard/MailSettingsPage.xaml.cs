/*
 * Wizard page for entering an e-mail recipient and subject, bound directly to the shared
 * EncryptionMailData. Moving back stores the current values without any checks. Moving forward
 * requires a non-empty recipient and subject and a recipient that matches an address pattern. On
 * any failure it shows a localized message, focuses the recipient box and keeps the wizard on this
 * page. OnEnter only updates the step indicator.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using System.Windows;
using System.Windows.Controls;

using Common;


using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard
{
    /// <summary>
    /// Interaction logic for MailSettingsPage.xaml
    /// </summary>
    public partial class MailSettingsPage : UserControl, IWizardPage
    {
        ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        EncryptionMailData m_data;

        //
        // Constructor
        // 

        public MailSettingsPage(EncryptionMailData data)
        {
            //Keep Data
            m_data = data;
                        
            //Bind Data
            this.DataContext = data;
            
            // The DataContext is assigned before the XAML is loaded, so the bindings find the data
            // as soon as they are created.
            InitializeComponent();                  
        }

        #region IWizzardPage Member

        public bool CanLeavePage(bool nextPage)
        {
            if (!nextPage)
            {
                // Going back skips validation, so incomplete values are still saved as defaults.
                m_data.StoreDefaultValues();
                return true;
            }

            // Check that there is a Recipient and subject line
            if (m_data.ReceipientString.Length == 0 || m_data.SubjectString.Length == 0)
            {
                 string mssg = Ash_Lang2.Interop.Lang._(
                    "PrivacyProtector.wizard.MainSettingsPage.EmptyField.Message",
                    "Please enter a valid e-mail address and subject for the mail.");
                 string caption = Ash_Lang2.Interop.Lang._(
                    "PrivacyProtector.wizard.MainSettingsPage.EmptyField.Caption",
                    "E-mail address or subject missing");

                MainWindow.Instance.ShowMessage(mssg, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Focus goes to the recipient box even when only the subject is empty.
                ReceipientTextBox.Focus();
                return false;
            }

            if (!System.Text.RegularExpressions.Regex.IsMatch(m_data.ReceipientString, @"^([0-9a-zA-Z][-.\w]*)@([0-9a-zA-Z][-.\w]*\.)+([a-zA-Z]{2,9})$"))
            {
                 // The invalid-address case reuses the same message keys and texts as the
                 // empty-field case.
                 string mssg = Ash_Lang2.Interop.Lang._(
                    "PrivacyProtector.wizard.MainSettingsPage.EmptyField.Message",
                    "Please enter a valid e-mail address and subject for the mail.");
                 string caption = Ash_Lang2.Interop.Lang._(
                    "PrivacyProtector.wizard.MainSettingsPage.EmptyField.Caption",
                    "E-mail address or subject missing");

                 MainWindow.Instance.ShowMessage(mssg, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                ReceipientTextBox.Focus();
                return false;
            }

            // Values are saved as defaults only after both checks pass.
            m_data.StoreDefaultValues();
            return true;
        } 

        public string HelpTopic
        {
            get { return PrivacyProtector.classes.Globals.HelpIDMailSettingsPage; }
        }

        public IWizardPage Next { get; set; }


        public void OnEnter(bool nextPage)
        {
            // Set step display
            stepControl.setStep(
                m_data.MailSettingsPageNumber,
                m_data.TotalPageNumbers
            );
            // The page number, the total and the description all come from the shared data, so the
            // step display follows what the data reports.
            stepControl.StepDescription = m_data.MailSettingsPageDescription;
        }

        public void OnEntered(bool nextPage)
        {
        }
        public void OnLeave(bool nextPage)
        {
        }

        public IWizardPage Prev { get; set; }


        #endregion
    }
}
