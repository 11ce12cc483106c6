/*
 * Provides the wizard page where the user sets the destination folder, file name and options for
 * encrypting the collected files. Entering the page starts a FileCollectorBackgroundWorker on the
 * shared EncryptionData. Its callbacks run on the page's dispatcher to show the file count and
 * size and to ask questions; when it finishes, the worker reference is cleared and the default
 * output name is set. While that reference is set, CanLeavePage refuses navigation in both
 * directions. Subscribers to ProgressChange are told when collection starts and ends, and an abort
 * sets IsAborted on the data, which the status callback then reports back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Ash_Lang2.Interop;

using PrivacyProtector.Interop.classes;

using Peru;

using PrivacyProtector.classes;
using PrivacyProtector.wizard.classes;


using System.Windows.Forms;

using Common;

using Common.Wizard.Interfaces;

namespace PrivacyProtector.wizard
{
    /// <summary>
    /// Interaction logic for DestinationPage.xaml
    /// </summary>
    public partial class DestinationPage : System.Windows.Controls.UserControl, IAbortableWizardPage
    {
        static private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();


        private EncryptionData m_data;
        /// <summary>
        /// Non-null only while a collection run is in progress; set in OnEnter and cleared in
        /// m_FileCollectorWorker_WorkerFinished.
        /// </summary>
        private FileCollectorBackgroundWorker m_FileCollectorWorker;
        /// <summary>
        /// Backing delegate for ProgressChange; it is invoked with None when collection starts and
        /// End when it finishes.
        /// </summary>
        private Constants.OnProgressHandler di;

        public DestinationPage(EncryptionData data)
        {
            // init data object
            m_data = data;

            InitializeComponent();

            // now that components are initialized, set datacontext
            DataContext = data;

            // The feature check waits until Loaded, when the XAML checkboxes are in place.
            Loaded += new RoutedEventHandler(DestinationPage_Loaded);
        }

        void DestinationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // hide secure delete checkboxes if disabled via ini
            secureDeleteFilesCheckbox.Visibility = (PPApp.Instance.Features.bEnableSecureDelete != 0) ? Visibility.Visible : Visibility.Collapsed;
            // The locked-files checkbox always mirrors the secure-delete checkbox's visibility.
            deleteLockedFilesOnRebootCheckBox.Visibility = secureDeleteFilesCheckbox.Visibility;
        }

        private void SelectFolderButton_Click(object sender, EventArgs e)
        {
            log.Info("DestinationPage - called select folder");

            System.Windows.Forms.FolderBrowserDialog d = new FolderBrowserDialog();
            d.Description = Lang._("PrivacyProtector.wizard.DestinationPage.SelectFolder", @"Select Folder");

            // The current folder is preselected only if it is set and still exists; otherwise the
            // dialog opens at its default location.
            Peru.Uri uri = m_data.DestinationFolderUri;

            if( (uri != null) && (Peru.System.FolderExists(uri)) ) // set current locaten of akready selected
            {
                d.SelectedPath = Pathes.UriToNativePath(uri);
            }

            if (d.ShowDialog() == DialogResult.OK)
            {
                String sPath = d.SelectedPath;

                // Adds a trailing backslash before conversion, so "C:\Data" becomes "C:\Data\"
                // while a root such as "C:\" stays as it is.
                if (!sPath.EndsWith(@"\"))
                {
                    sPath += @"\";
                }

                log.Info("DestinationPage - selected folder: " + sPath);

                m_data.DestinationFolderUri = Pathes.NativePathToUri(sPath);

                // The result is ignored here; CanLeavePage calls the same check again and blocks
                // navigation when it fails.
                utils.CheckReadOnlyDestinationFolder(m_data.DestinationFolderUri);
            }

            // Runs after both OK and Cancel.
            d.Dispose();
        }

        #region IAbortableWizardpage Members

        
        public bool IsAborted
        {
            
            get { return m_data.IsAborted; }
        }



        #endregion

        #region IWizardpage Members

        
        public bool CanLeavePage(bool nextPage)
        {
            // Blocks back and next alike while files are still being collected.
            if (m_FileCollectorWorker != null)   // nicht moeglich in dieser Phase weiterzuklicken, da noch am Berechnen ...
                return false;

            if (!nextPage)
            {
                m_data.StoreDefaultValues();   // only store if backbutton is pressed
                return true;
            }

            // Key files are converted to normal files unless originals are to be deleted and the
            // user answers No to the warning; in that case they are left as they are.
            int nKey = m_data.GetOutputFileListKeyFilesCount();

            if (nKey > 0)
            {

               if(m_data.DeleteOriginalFiles)
               {
                    String sText    = Lang._("PrivacyProtector.keyfilesSelected.text",@"Your selection contains at least one security key. After deleting the security key, it is impossible to decrypt files which were encrypted with this security key.
Do you really want to delete the security key file?");
                    String sCaption = Lang._("PrivacyProtector.keyfilesSelected.caption", @"Key files selected");

                    DialogResult res = MainWindow.Instance.ShowMessage(sText, sCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (res == DialogResult.Yes)
                    {
                        m_data.TransferKeyFilesToNormalFiles();
                    }
               }
               else
               {
                    m_data.TransferKeyFilesToNormalFiles();
               }
             
            }

            // Apart from the message, this also sets the progress control to its failed state.
            if (m_data.GetOutputFileListOkCount() == 0)    // wenn keine Dateien selektiert => Meldung und Abbruch
            {
                MainWindow.Instance.ShowMessage(m_data.NoFilesSelectedErrorText, m_data.NoFilesSelectedErrorCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                ShowProgress( false, true);
                return false;
            }

            if (m_data.DestinationFolderUri == null)                 // wenn kein Zielordner => Meldung und Abbruch
            {
                String sText    = Lang._("PrivacyProtector.DestinationPage.NoDestinationFolder.Text",    @"Please select a destination folder for the encryption.");
                String sCaption = Lang._("PrivacyProtector.DestinationPage.NoDestinationFolder.Caption", @"No destination folder");

                MainWindow.Instance.ShowMessage(sText, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // we want to remove all common extensions from user input, so we are getting more use friendly. 
            // if we dont have any filename in user input, save won't proceed.
            // if the user should input invalid chars (like */\ ?..) they will get autocorrected later
            // Because of this, we want to handle this process after the 'SelfExtract' check was performed in the buttonclick event.
            String sAlternateFilename = m_data.RemoveAllPPRelatedExtendions(m_data.OutputFilename);
                            
            // Only the stripped copy is tested; OutputFilename itself is not changed here. A name
            // that consists only of extensions strips to empty and stops navigation.
            if (sAlternateFilename.Length < 1)                 // wenn kein Dateiname eingegeben => Meldung und Abbruch
            {
                String sText    = Lang._("PrivacyProtector.DestinationPage.NoFilename.Text",    @"Please select a destination filename for the encryption.");
                String sCaption = Lang._("PrivacyProtector.DestinationPage.NoFilename.Caption", @"No destination filename");

                MainWindow.Instance.ShowMessage(sText, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // check if destination drive is readonly (happens on optical media) and ask for alternate path
            if(!utils.CheckReadOnlyDestinationFolder(m_data.DestinationFolderUri))
            {
                // A read-only destination keeps the user on the page and nothing is stored.
                return false;
            }

            m_data.StoreDefaultValues();
            return true;
        }

        
        public string HelpTopic
        {
            get { return PrivacyProtector.classes.Globals.HelpIDDestinationPage; }
        }

        public void OnEnter(bool nextPage)
        {
            countingFilesLabel.Visibility = System.Windows.Visibility.Visible;
            // The counting label is made visible and animated on every entry;
            // m_FileCollectorWorker_WorkerFinished fades it out again.
            BeginStoryboard( ((System.Windows.Media.Animation.Storyboard)Resources["showCountingFilesLabel"]) );

            stepControl.setStep(m_data.DestinationPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.DestinationPageDescription;

            // Progress is shown as running, not failed, while collection is underway.
            ShowProgress(true, false);

            // Both checkboxes follow the data flags again on each entry.
            CheckboxSelfExtract.Visibility = (m_data.AllowSelfExtract) ? Visibility.Visible : Visibility.Collapsed;
            CheckboxDeleteArchiveAfterBurning.Visibility = (m_data.AllowDeleteAfterBurn) ? Visibility.Visible : Visibility.Collapsed;

            // A new worker is created on each entry, and all three handlers are attached before
            // RunWorkerAsync so no event is missed.
            m_FileCollectorWorker = new FileCollectorBackgroundWorker(m_data);
            m_FileCollectorWorker.UpdateStatusHandler     += new FileCollectorBackgroundWorker.UpdateStatusEventHandler(m_FileCollectorWorker_UpdateStatus);
            m_FileCollectorWorker.ShowMessageBoxHandler   += new FileCollectorBackgroundWorker.ShowMessageBoxEventHandler(m_FileCollectorWorker_ShowMessageBox);
            m_FileCollectorWorker.WorkerFinishedHandler   += new FileCollectorBackgroundWorker.WorkerFinishedEventHandler(m_FileCollectorWorker_WorkerFinished);

            if (di != null)
            {
                if (ParentWizard != null) // genauerer check, da eigentlich immer der Fall nur in ganz ganz seltenen Fällen nicht
                {
                    // ParentWizard is a weak reference, so Target is null once the wizard is
                    // collected, and the as-cast yields null for a non-IWizard.
                    di(ParentWizard.Target as IWizard, this, Constants.ProgressState.None);
                }
            }

            m_FileCollectorWorker.RunWorkerAsync();
        }

        public void OnEntered(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {
            // autocorrect the filename if needed
            // use a soft autocorrection, so we only want to correct the extension (if needed)
            // we dont check for provided valid filename (2nd param is false)
            if (nextPage)
            {
                // Runs only on forward navigation; going back leaves the name as typed.
                m_data.AutocorrectFileName(m_data.MakeSelfExtract, false);
            }
        }

        public IWizardPage Prev
        {
            get;
            set;
        }

        #endregion

        #region IProgressable Members

        public void ShowProgress(Boolean bProgressVisible, Boolean bFail)
        {
            ProgressControl.ShowProgress( bProgressVisible , bFail );
        }

        #endregion

        private void CheckboxSelfExtract_Checked(object sender, RoutedEventArgs e)
        {
            // Checkbox toggles pass true as the second argument (strict correction), unlike the
            // soft correction in OnLeave.
            m_data.AutocorrectFileName(true, true);
        }

        private void CheckboxSelfExtract_Unchecked(object sender, RoutedEventArgs e)
        {
            m_data.AutocorrectFileName(false, true);
        }

        #region FileCollector Callbacks

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so bResult holds the value set inside the lambda
        /// before it is returned. It becomes false once the data is flagged as aborted.
        /// </summary>
        public Boolean m_FileCollectorWorker_UpdateStatus(object sender, int nFileCount, long nFileSize)
        {
            Boolean bResult = true;
 
            this.Dispatcher.Invoke(new System.Action( () => 
                {
                    String str_num   = "";
                    String str_units = "";
                    // Splits the byte count into a number string and a unit string for the two
                    // labels.
                    PrivacyProtector.classes.utils.common.bytesToDisplayData(nFileSize, ref str_num, ref str_units);
                    ArchiveSizeLabelValue.Content = str_num;
                    ArchiveSizeLabelUnit.Content  = str_units;

                    FilecountLabel.Content = nFileCount.ToString();
                    bResult = !m_data.IsAborted;
                }
                )
            );

            return bResult;
        }

        public DialogResult m_FileCollectorWorker_ShowMessageBox(object sender, string sCaption, string sText, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
        
            // Invoke waits for the dialog to close, so the user's answer replaces No before it is
            // returned.
            DialogResult result = DialogResult.No;

            this.Dispatcher.Invoke(new System.Action( () => 
                    {
                        result = MainWindow.Instance.ShowMessage(sText, sCaption, buttons, icon);
                    }
                )
            );

            return result;
        }

        public void m_FileCollectorWorker_WorkerFinished(object sender)
        {
            log.Info("Destinationpage - FileCollectorWorker results: aborted: " + m_data.IsAborted + "errorresult: " + m_data.LastError);

            // Clearing the reference is what lets CanLeavePage allow navigation again.
            m_FileCollectorWorker = null;

            // The default output name is set only after collection, once the collected lists are
            // filled.
            m_data.AutoInitDefaultName();

            // Mache das Ding nach nem kurzen Timeout unsichtbar.
            Storyboard stb = ((Storyboard)Resources["hideCountingFilesLabel"]).Clone();
            // The storyboard is cloned so the Completed handler goes on a private copy, not on the
            // shared resource; each run hides the label through its own copy.
            stb.Completed += (object sender2, EventArgs args2) =>
            {
                countingFilesLabel.Visibility = System.Windows.Visibility.Hidden;
            };
            BeginStoryboard(stb);

            log.Info("FileCollectorWorker fileokcount: " + m_data.GetOutputFileListOkCount());
            log.Info("FileCollectorWorker folderokcount: " + m_data.GetOutputFolderListOkCount());
            log.Info("FileCollectorWorker osfilecount: " + m_data.GetOutputFolderListOkCount());
            log.Info("FileCollectorWorker keyfilescount: " + m_data.GetOutputFolderListOsCount());
            log.Info("FileCollectorWorker encryptedcount: " + m_data.GetOutputFileListEncryptedCount());

            // Success needs at least one OK file or key file and no abort. For example, 0 OK files
            // plus 2 key files counts as success, while any abort counts as failure.
            Boolean bSuccess = (m_data.GetOutputFileListOkCount() + m_data.GetOutputFileListKeyFilesCount()) > 0 && !m_data.IsAborted;
            ShowProgress(false, !bSuccess);

            if (di != null)
            {
                if (ParentWizard != null)  // genauerer check, da eigentlich immer der Fall nur in ganz ganz seltenen Fällen nicht
                {
                    // finish progress after callback (to let UI update dialog)
                    di(ParentWizard.Target as IWizard, this, Constants.ProgressState.End);
                }
            }

        }

        #endregion

        #region IWizardpage Members

        public IWizardPage Next
        {
            get;
            set; 
        }

        #endregion

        #region IProgressable Members

        /// <summary>
        /// The event accessors store subscribers in di, which OnEnter and
        /// m_FileCollectorWorker_WorkerFinished invoke directly.
        /// </summary>
        public event Constants.OnProgressHandler ProgressChange
        {
            add { di += value; }
            remove { di -= value; }
        }

        #endregion

        #region IAbortableWizardPage Members

        public void AbortProcess()
        {
            // Nothing happens unless the user confirms. Confirming only sets IsAborted, which the
            // next status callback returns as false.
            if (!MainWindow.Instance.AskForCancel())
                return;

            log.Info("Destinationpage abort initiated: " + m_data.GetOutputFileListOkCount());
            m_data.IsAborted = true;
        }

        #endregion

        /// <summary>
        /// Held weakly, so the page doesn't keep the wizard alive; it is checked for null before
        /// progress is reported.
        /// </summary>
        public System.WeakReference ParentWizard
        {
            get;
            set;
        }
    }
}
