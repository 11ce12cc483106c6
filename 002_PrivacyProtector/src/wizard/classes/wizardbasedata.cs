/*
 * Holds state shared by the wizard pages and background workers: an abort flag with change
 * notification, the last error code, the wizard mode, page titles, and two lists of files whose
 * deletion failed or must wait for a restart. Workers clear the lists at the start of a run and
 * add URIs through AddDeleteProblemFileUri as the native side reports them. They then call
 * HandleDeleteDelayToRebootFiles to register reboot deletions and tell the user the outcome, while
 * HandleDeleteProblemFiles reports files that could not be deleted. Both report methods name at
 * most five files, then append an ellipsis.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows.Forms;
using PrivacyProtector.Interop.classes;
using Ash_Lang2.Interop;
using Peru;


namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class WizardBaseData : BaseBindingItem
    {
        public static readonly String IsBottombarVisiblePropertyName = "IsBottombarVisible";
        /// <summary>
        /// Listeners compare PropertyChangedEventArgs.PropertyName with this value to cancel a
        /// worker when the abort flag turns true.
        /// </summary>
        public static readonly String IsAbortedPropertyName = "IsAborted";


        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private bool _isAborted;
        private int _lastError;

        private bool _hasCryptionStageFinished;

        /// <summary>
        /// Files that could not be deleted; HandleDeleteProblemFiles reports them but does not
        /// clear the list.
        /// </summary>
        private List<Peru.Uri> m_DeleteFailedFiles = new List<Peru.Uri>();
        /// <summary>
        /// Files to delete at the next restart; HandleDeleteDelayToRebootFiles empties this list on
        /// every call, success or failure.
        /// </summary>
        private List<Peru.Uri> m_DeleteDelayToRebootFiles = new List<Peru.Uri>();



        public WizardBaseData()
        {
            this.wizardMode = WizardMode.wm_Invalid;
            this._isAborted = false;
            this._lastError = 0;
            _hasCryptionStageFinished = false;
            m_DeleteFailedFiles.Clear();
            m_DeleteDelayToRebootFiles.Clear();

        }

        public bool HasCryptionStageFinished
        {
          get { return _hasCryptionStageFinished; }
          set { _hasCryptionStageFinished = value;}
        }

        public bool IsAborted
        {
            get { return _isAborted; }
            // The notification fires on every assignment, even when the value is unchanged, so
            // listeners also see resets to false.
            set
            {
                _isAborted = value;
                notifyPropertyChanged(IsAbortedPropertyName);
            }
        }

        public enum WizardMode
        {
            wm_Invalid,
            wm_EncryptFiles,
            wm_EncryptBurnFiles,
            wm_EncryptMailFiles,
            wm_DecryptFiles
        };


        public string PageMainTitle { get; set; }
        public string PageSubTitle { get; set; }
        public System.Windows.Media.ImageSource TitlePageIcon { get; set; }

        public int TotalPageNumbers { get; set; }




        public WizardMode wizardMode { get; set; }

        /// <summary>
        /// Returns true regardless of any state.
        /// </summary>
        public bool IsBottombarVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Negative values mean failure, e.g. -100, -200, -300 or -555 as set by the workers;
        /// unlike IsAborted, changes raise no notification.
        /// </summary>
        public int LastError { get { return _lastError; } set { _lastError = value; } }

        public virtual void CleanOutputFileLists()
        {
            m_DeleteFailedFiles.Clear();
            m_DeleteDelayToRebootFiles.Clear();
        }

        /// <summary>
        /// Same effect as CleanOutputFileLists but not virtual, so a subclass override of that
        /// method does not change what this does.
        /// </summary>
        public void CleanDeleteFileProblemList()
        {
            m_DeleteFailedFiles.Clear();
            m_DeleteDelayToRebootFiles.Clear();
        }
        /// <summary>
        /// The flag picks the list: true goes to the reboot list, false to the failed list;
        /// duplicates are not filtered.
        /// </summary>
        public void AddDeleteProblemFileUri(Peru.Uri fileuri, bool bDelayToReboot)
        {
            if (bDelayToReboot)
            {
                m_DeleteDelayToRebootFiles.Add(fileuri);
            }
            else
            {
                m_DeleteFailedFiles.Add(fileuri);
            }
        }

        // return < 0 if could not set marker to delay to next reboot
        public int HandleDeleteDelayToRebootFiles()
        {
            int nNumFiles, nCount;

            // On success the return value is the count scheduled, which can be 0 with no message
            // shown; on failure it is -1 after a message.
            nNumFiles = m_DeleteDelayToRebootFiles.Count;
            log.Info("HandleDeleteDelayToRebootFiles: " + nNumFiles.ToString());
            // The whole list is handed over in one call, and a false result is treated as failure
            // for all of it.
            if (!PPAdminTools.DeleteFilesOnReboot(m_DeleteDelayToRebootFiles))
            {
                nNumFiles = -1;

                string sText = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.DelayedForDeleteFilesFailed.text", "The following files and folders were not deleted:");
                string sCaption = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.DeleteFilesFailed.caption", "Items ignored");

                sText += "\n\n";

                nCount = 0;
                for (int i = 0; i < m_DeleteDelayToRebootFiles.Count; i++)
                {

                    // With 7 files, names 1 to 5 are appended, then at i = 5 nCount is 5, so "..."
                    // is added and the loop stops; with exactly 5 files no ellipsis appears.
                    if (nCount >= 5)
                    {
                        sText += "...\n";
                        break;
                    }
                    nCount++;

                    sText += m_DeleteDelayToRebootFiles[i].Filename + "\n";
                }


                MainWindow.Instance.ShowThreadedMessage(
                    sText,
                    sCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);


                // The list is cleared on failure too, so a later call does not report the same
                // files again.
                m_DeleteDelayToRebootFiles.Clear();
                return -1;
            }
            else
            {
                if (nNumFiles > 0)
                {
                    string sText = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.DelayedForDeleteFilesSuccess.text", "%COUNT% files will be deleted the next time the computer restarts.");
                    string sCaption = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.DelayedForDeleteFilesSuccess.caption", "Files marked for deletion");

                    // For example, 3 scheduled files produce "3 files will be deleted the next
                    // time the computer restarts."
                    sText = sText.Replace("%COUNT%", nNumFiles.ToString());

                    MainWindow.Instance.ShowThreadedMessage(
                        sText,
                        sCaption,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                }
            }
            m_DeleteDelayToRebootFiles.Clear();
            return nNumFiles;
        }


        /// <summary>
        /// Reports only, with the same five-name limit; the failed list is kept, so a second call
        /// shows the same names until one of the clean methods runs.
        /// </summary>
        public void HandleDeleteProblemFiles()
        {
            

            log.Info("HandleDeleteProblemFiles: " + m_DeleteFailedFiles.Count.ToString());
            if (m_DeleteFailedFiles.Count > 0)
            {
                string sText = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.DeleteFilesFailed.text", "The following files and folders were blocked by another process. This files were not deleted:");
                string sCaption = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.DeleteFilesFailed.caption", "Items ignored");

                sText += "\n\n";

                int nCount = 0;
                for (int i = 0; i < m_DeleteFailedFiles.Count; i++)
                {

                    if (nCount >= 5)
                    {
                        sText += "...\n";
                        break;
                    }
                    nCount++;
                    

                    sText += m_DeleteFailedFiles[i].Filename + "\n";
                }

                MainWindow.Instance.ShowMessage(
                    sText,
                    sCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }
    }
}
