/*
 * Provides the wizard page where the user picks an encrypted file to decrypt. The choice is stored
 * in the shared DecryptionData, which is also the page's DataContext. Moving forward is allowed
 * only when a file is set, exists and is recognised as encrypted; going back is always allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Ash_Lang2.Interop;

using PrivacyProtector.Interop.classes;
using PrivacyProtector.classes;

using Peru;

using System.Windows.Forms;
using PrivacyProtector.wizard.classes;

using Common;
using Common.Wizard.Interfaces;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaction logic for EncryptedFileSelectionPage.xaml
    /// </summary>
    public partial class EncryptedFileSelectionPage : System.Windows.Controls.UserControl, IWizardPage
    {
        static private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Shared with the other decryption pages; the file picked here is read from it when
        /// navigation is checked.
        /// </summary>
        private DecryptionData m_data;

        public EncryptedFileSelectionPage(DecryptionData data)
        {
            m_data = data;

            InitializeComponent();

            DataContext = data;
        }

        /// <summary>
        /// The result of the dialog is written straight to SourceFileString. CanLeavePage later
        /// validates SourceFileUri, so a bad pick is only reported when the user tries to go on.
        /// </summary>
        private void SelectFileButton_Click(object sender, RoutedEventArgs e)
        {
            m_data.SourceFileString = MainWindow.Instance.HandleSelectFile(Globals.APP_FILEEXTENSIONFILTER, Globals.OPENFILE_ENCRYPT_FILE);
        }

        #region IWizardpage Members

        public bool CanLeavePage(bool nextPage)
        {
            // Back navigation skips validation but still stores defaults.
            if (!nextPage)
            {
                m_data.StoreDefaultValues();   // only store if backbutton is pressed
                return true;
            }

            if (m_data.SourceFileUri == null)                 // no file to decrypt selected => error dialog and abort
            {
                String sText    = Lang._("PrivacyProtector.EncryptedFileSelectionPage.NoFiles.Text",    @"Please select a file to be decrypted.");
                String sCaption = Lang._("PrivacyProtector.EncryptedFileSelectionPage.NoFiles.Caption", @"No file selected");

                MainWindow.Instance.ShowMessage(sText, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // || short-circuits, so IsEncryptedFile is only asked about a file that exists. A
            // missing file and a non-encrypted file get the same message.
            if (!Peru.System.FileExists(m_data.SourceFileUri) || !PPApp.Instance.IsEncryptedFile(m_data.SourceFileUri) ) // wenn keine Datei gewählt oder nicht verschlüsselt  => Meldung und Abbruch
            {
                String sText    = Lang._("PrivacyProtector.EncryptedFileSelectionPage.NoValidFiles.Text",    @"Please select a valid file to be decrypted.");
                String sCaption = Lang._("PrivacyProtector.EncryptedFileSelectionPage.NoFiles.Caption", @"No file selected");

                MainWindow.Instance.ShowMessage(sText, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Defaults are stored only after both checks pass.
            m_data.StoreDefaultValues();
            return true;
        }

        public string HelpTopic
        {
            get { return Globals.HelpIDEncryptedFileSelectionPage; }
        }

        public IWizardPage Next
        {
            get;
            set;
        }

        public void OnEnter(bool nextPage)
        {
            // Step number, total and description are taken from the shared data on each entry.
            stepControl.setStep(m_data.FileSelectionPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.FileSelectionPageDescription;
        }

        public void OnEntered(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {
        }

        public IWizardPage Prev
        {
            get;
            set;
        }


        

        #endregion
    }
}
