/*
 * A wizard page where the user chooses the folder that decrypted files are written to. The
 * DecryptionData object is both the field the page edits and the DataContext for its bindings. A
 * folder browser writes the chosen path back into the data. On forward navigation CanLeavePage
 * blocks the move if the read-only check fails, and on any allowed leave it stores the inputs as
 * defaults.
 */
namespace PrivacyProtector
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;

    using Common;
    using Common.Logging.Interfaces;
    using Common.Logging.Classes;

    using PrivacyProtector.wizard.classes;
    using PrivacyProtector.classes;

    /// <summary>
    /// Interaction logic for DecryptionOptionsPage.xaml
    /// </summary>
    public partial class DecryptionOptionsPage : System.Windows.Controls.UserControl, IWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The shared wizard data; edits made here are seen by later pages through the same object.
        /// </summary>
        private DecryptionData m_data;
        
        public DecryptionOptionsPage(DecryptionData data)
        {
            m_data = data;
            InitializeComponent();

            DataContext = data;
        }

        private void SelectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info("DecryptionOptionsPage - called select folder");
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();

            folderBrowserDialog1.Description = Ash_Lang2.Interop.Lang._("PrivacyProtector.wizard.DestinationPage.SelectFolder", "Select Folder");

            // The dialog only starts in the stored folder if that folder still exists; otherwise
            // it opens at its default location.
            Peru.Uri usedFolder = m_data.DestinationFolderUri;
            if (usedFolder != null
                && Peru.System.FolderExists(usedFolder))
            {
                folderBrowserDialog1.SelectedPath = Peru.Pathes.UriToNativePath(usedFolder);
            }

            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                string pszPath = folderBrowserDialog1.SelectedPath;
                // A trailing backslash is added so the value is always in folder form. For
                // example, "C:\Out" becomes "C:\Out\" before it is converted to a Uri.
                if (!pszPath.EndsWith(@"\"))
                {
                    pszPath += @"\";
                }
                log.Info("DecryptionOptionsPage - selected folder: " + pszPath);
                m_data.DestinationFolderUri = Peru.Pathes.NativePathToUri(pszPath);
                // The read-only check runs right after a folder is picked, and it runs again in
                // CanLeavePage before moving forward.
                wizard.utils.CheckReadOnlyDestinationFolder(m_data.DestinationFolderUri);
            }
            folderBrowserDialog1.Dispose();
            folderBrowserDialog1 = null;
        }

        /// <summary>
        /// The help topic for this page
        /// </summary>
        public string HelpTopic => Globals.HelpIDDecryptionOptionsPage;

        #region IWizardPage Members

        /// <summary>
        /// Going back skips the read-only check, but the current inputs are still saved as
        /// defaults.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            if (nextPage)
            {
                if (!wizard.utils.CheckReadOnlyDestinationFolder(m_data.DestinationFolderUri))
                {
                    return false;
                }
            }
            m_data.StoreDefaultValues(); // save last input
            return true;
        }

        public IWizardPage Next { get; set; }

        public void OnEnter(bool nextPage)
        {
            // Updates the step indicator with this page's number out of the total page count.
            stepControl.setStep(m_data.DecryptOptionsPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.DecryptOptionsPageDescription;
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
