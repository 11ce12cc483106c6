/*
 * Background worker that expands the selected files and folders of a FileSelectorData into its
 * output lists. It walks folders depth-first and reports file count and size through
 * UpdateStatusHandler, whose false return cuts the walk short. Setting IsAborted on the data
 * cancels the run through a property-change subscription. On completion it either clears the lists
 * after an abort, or reports skipped system and already-encrypted items and, outside encryption,
 * asks whether selected key files become normal files; then it raises WorkerFinishedHandler.
 * Without handlers, status reports count as true and dialogs as No.
 */
using System.Windows.Forms;
using Common.Logging.Classes;
using Peru;

using PrivacyProtector.classes.utils;

namespace PrivacyProtector.wizard.classes
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using Ash_Lang2.Interop;
    using Common;
    using Common.Logging.Interfaces;

    [DesignerCategory("Code")]
    public class FileCollectorBackgroundWorker : AshBackgroundWorker
    {
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public delegate DialogResult ShowMessageBoxEventHandler(object sender, string sCaption, string sText, MessageBoxButtons buttons, MessageBoxIcon icon);

        public event ShowMessageBoxEventHandler ShowMessageBoxHandler;

        public delegate bool UpdateStatusEventHandler(object sender, int nFileCount, long nFileSize);

        public event UpdateStatusEventHandler UpdateStatusHandler;

        public delegate void WorkerFinishedEventHandler(object sender);

        public event WorkerFinishedEventHandler WorkerFinishedHandler;

        /// <summary>
        /// The worker fills this object's output lists on the background thread and reads them back
        /// in the completion handler.
        /// </summary>
        private FileSelectorData m_data;

        [SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "in release case it is done from caller.")]
        public FileCollectorBackgroundWorker(FileSelectorData data)
        {
            m_data = data;

            WorkerSupportsCancellation = true;
            m_data.PropertyChanged += data_PropertyChanged;
            DoWork += Thread_DoWork;
            RunWorkerCompleted += Thread_RunWorkerCompleted;
        }

        /// <summary>
        /// Only an IsAborted change to true requests cancellation. The walk notices it at its
        /// CancellationPending checks, not at once.
        /// </summary>
        private void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
                if (m_data.IsAborted)
                {
                    CancelAsync();
                }
        }

        private void Thread_ClearFileLists()
        {
            m_data.CleanOutputFileLists();
        }

        private bool Thread_AddFileToLists(Uri fileuri)
        {
            m_data.AddFileToOutputList(fileuri);
            // The count and size include key files, each counted as 8192 bytes rather than its
            // real size. A false from the status handler is passed up so the caller stops adding.
            return HandleUpdateStatus(m_data.GetOutputFileListOkCount() + m_data.GetOutputFileListKeyFilesCount(),
                                      m_data.GetOutputFileListOkSize() + (m_data.GetOutputFileListKeyFilesCount() * 8192));
        }

        private bool Thread_AddFolderToLists(Uri folderuri)
        {
            return m_data.AddFolderToOutputList(folderuri);
        }

        /// <summary>
        /// A folder that AddFolderToOutputList rejects is skipped together with its contents. Only
        /// visible entries with the file scheme are taken. A false status return, or any exception
        /// (which is logged), ends only this folder's listing, and the calling level goes on with
        /// its next entry.
        /// </summary>
        private void Thread_RecurseWorkFolder(Uri folder)
        {
            if (CancellationPending) return;

            if (!Thread_AddFolderToLists(folder)) return;

            // using disposes the cursor on every exit, including the early returns.
            using (FileObjectCursor cursor = FileSystemManager.CreateVirtualFolderContentsCursor(folder))
            {
                try
                {
                    while (true ==cursor.Next())
                    {
                        Uri entryUri = cursor.GetURI();

                        if (common.uriHasScheme(entryUri, "file") &&
                            (!cursor.IsHidden()))
                        {
                            if (cursor.IsFile())
                            {
                                // append all found files to the file list
                                if (!Thread_AddFileToLists(entryUri))
                                    return;
                            }
                            else
                            {
                                //it is a folder and called recursively
                                Thread_RecurseWorkFolder(entryUri);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    log.Exception(e);
                }
            }
        }

        private void Thread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cleared at the start so an abort left over from an earlier run does not make this
            // run's completion look aborted.
            m_data.IsAborted = false;
            log.Info("FilecollectorWorker doWork");
            Thread_ClearFileLists();
            // Sends 0 files and 0 bytes before any work. The handler can end the run here by
            // returning false.
            if (!HandleUpdateStatus(0, 0))
                return;

            if (CancellationPending) return;

            var inputFileList = m_data.GetInputFileList();
            log.Info("FilecollectorWorker input count: " + inputFileList.Count.ToString());


            for (int n = 0; n < inputFileList.Count; n++)
            {
                if (CancellationPending) return;

                Uri inputUri = inputFileList[n];

                // Files are added directly, and folders go through the recursive walk.
                if (!inputUri.IsFolder)
                {
                    if (!Thread_AddFileToLists(inputUri))
                        return;
                }
                else
                {
                    Thread_RecurseWorkFolder(inputUri);
                }
            }
        }

        private void Thread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_data.IsAborted)
            {
                log.Info("FilecollectorWorker aborted by user");
                // After an abort the partial lists are discarded and a 0/0 status is sent, with
                // its return value ignored.
                m_data.CleanOutputFileLists();
                HandleUpdateStatus(0, 0);
            }
            else
            {
                log.Info("FilecollectorWorker completed");
                var osFolderList = m_data.GetOutputFolderListOs();
                var osFileList = m_data.GetOutputFileListOs();
                log.Info("FilecollectorWorker detected good elements: " + m_data.GetOutputFolderListOkCount().ToString()
                         + "-" + m_data.GetOutputFileListOkCount().ToString());
                log.Info("FilecollectorWorker detected os elements: " + osFolderList.Count.ToString() + "-" + osFileList.Count.ToString());
                log.Info("FilecollectorWorker detected key file elements: " + m_data.GetOutputFileListKeyFilesCount().ToString());

                if ((osFileList.Count > 0) || (osFolderList.Count > 0))
                {
                    var strMessage = Lang._("PrivacyProtector.osItemsSelected.text",
                        "The following items are essential operating system components and can not be encrypted, decrypted or wiped. They will be ignored:");
                    var strCaption = Lang._("PrivacyProtector.itemsIgnored.caption", "Items ignored");


                    strMessage += "\n\n";
                    // nCount is shared by both loops, so the dialog lists at most five items in
                    // total, folders first. Example: 3 system folders and 4 files show the 3
                    // folders, 2 files, then "...".
                    var nCount = 0;
                    for (int i = 0; i < osFolderList.Count; i++)
                    {
                        if (nCount >= 5)
                        {
                            strMessage += "...\n";
                            break;
                        }
                        else
                        {
                            nCount++;
                        }
                        strMessage += utils.TryGetRelativePath(osFolderList[i], m_data.BaseUri) + "\n";
                    }
                    for (int i = 0; i < osFileList.Count; i++)
                    {
                        if (nCount >= 5)
                        {
                            strMessage += "...\n";
                            break;
                        }
                        else
                        {
                            nCount++;
                        }
                        strMessage += utils.TryGetRelativePath(osFileList[i], m_data.BaseUri) + "\n";
                    }

                    HandleShowMessageBox(strCaption, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }


                osFileList = m_data.GetOutputFileListEncrypted();
                log.Info("FilecollectorWorker detected encrypted elements: " + osFileList.Count.ToString());

                if (osFileList.Count > 0)
                {
                    var strMessage = Lang._("PrivacyProtector.alreadyEncrypted.text",
                        "The following files are already encrypted and have been ignored:");
                    var strCaption = Lang._("PrivacyProtector.itemsIgnored.caption", "Items ignored");


                    strMessage += "\n\n";
                    // Lists the first five encrypted files, then "..." if more remain.
                    for (int i = 0; i < osFileList.Count; i++)
                    {
                        if (i >= 5)
                        {
                            strMessage += "...\n";
                            break;
                        }
                        strMessage += utils.TryGetRelativePath(osFileList[i], m_data.BaseUri) + "\n";
                    }
                    HandleShowMessageBox(strCaption, strMessage, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                osFileList = m_data.GetOutputFileListKeyFiles();
                if (osFileList.Count > 0)
                {
                    // The key-file question is asked only when the data is not an EncryptionData.
                    // Otherwise key files stay in their own list.
                    var encryptData = m_data as EncryptionData;
                    if (encryptData == null)
                    {
                        var strMessage = Lang._("PrivacyProtector.keyfilesSelected.text",
                            "Your selection contains at least one security key. After deleting the security key, it is impossible to decrypt files which were encrypted with this security key.\nDo you really want to delete the security key file?");
                        var strCaption = Lang._("PrivacyProtector.keyfilesSelected.caption", "Key files selected");

                        DialogResult dlgResult = HandleShowMessageBox(strCaption, strMessage, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        // Yes moves the key files into the normal list. No, which is also the
                        // result with no handler attached, leaves them apart.
                        if (dlgResult == DialogResult.Yes)
                        {
                            m_data.TransferKeyFilesToNormalFiles();
                        }
                    }
                }
            }

            // Raised in both the aborted and the normal case, after any message box handler has
            // returned.
            if (WorkerFinishedHandler != null)
            {
                WorkerFinishedHandler(this);
            }
        }

        /// <summary>
        /// With no subscriber the result is true, so the walk continues.
        /// </summary>
        public bool HandleUpdateStatus(int nFileCount, long nFileSize)
        {
            if (UpdateStatusHandler != null)
            {
                return UpdateStatusHandler(this, nFileCount, nFileSize);
            }
            return true;
        }

        /// <summary>
        /// With no subscriber the result is No, so nothing that needs a Yes is done.
        /// </summary>
        public DialogResult HandleShowMessageBox(string sCaption, string sText, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (ShowMessageBoxHandler != null)
            {
                return ShowMessageBoxHandler(this, sCaption, sText, buttons, icon);
            }
            return DialogResult.No;
        }
    }
}
