/*
 * Two background workers run an encryption job on the worker thread and report its outcome through
 * the base class's status messages: one encrypts and then mails the archive, the other only
 * encrypts. Each constructor attaches the DoWork handler. That handler drives a fresh encoder
 * object through Init, StartTask, SetPassword, SetBaseFolder, one AddFile per file and DoTask,
 * storing every step's code in the shared data object's LastError and stopping at the first
 * failing step. After a clean run the originals can be deleted, with failures collected as problem
 * entries, which the reboot callback also adds to. HandleDeleteDelayToRebootFiles then runs, and a
 * final status message carries the resulting text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using PrivacyProtector.Interop.classes;
using System.Diagnostics;
using Peru;
using Ash_Lang2.Interop;
using Common;
using Common.Mailer;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Uri = Peru.Uri;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// background worker class to do the encryption
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class EncryptingAndMailBackgroundWorker : CryptingBackgroundWorker, IDeleteProgressHandler, IDeleteFileOnRebootCallbackMessageHandler
    {
        /// <summary>
        /// One logger per class; the plain worker below has its own.
        /// </summary>
        static readonly private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The same object is handed to the base class, so both share one EncryptionMailData and
        /// see the same LastError and flags.
        /// </summary>
        private EncryptionMailData m_Encryptiondata;

        /// <summary>
        /// The worker does nothing until the base BackgroundWorker is started, because the handler
        /// attached here is the only one registered by this class.
        /// </summary>
        public EncryptingAndMailBackgroundWorker(EncryptionMailData data) : base(data)
        {
            m_Encryptiondata = data;
            this.DoWork += new DoWorkEventHandler(EncryptingBackgroundWorker_DoWork);
        }


        private void EncryptingBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // IsAborted is only ever set to true by the AddFile loop, so it is reset here to
            // reflect this run alone.
            m_Encryptiondata.IsAborted = false;
            // Cancelling before start returns before any status message is sent.
            if (CancellationPending)
                return;
            handleStatusProgressMessage(Statustype.st_InitializeEncoder, 0, 0, Lang._("PrivacyProtector.wizard.Encrypting.Initialize", "Initialize encryption..."));
            // Both texts are fetched up front; sSentenceFinish is overwritten as later steps fail.
            string sSentenceFinish = Lang._("PrivacyProtector.wizard.EncryptAndSendMail.FinishedSuccess", "The encryption and sending the mail has been successful.");
            string sSentenceError = Lang._("PrivacyProtector.wizard.EncryptAndSendMail.FinishedError", "Data encryption has ended with an error.");
            try
            {
                // Problem entries are added during deletion and by HandleDelayFileToReboot, so the
                // list is emptied first.
                m_Encryptiondata.CleanDeleteFileProblemList();
                log.Info("EncryptAndMailWorker starting");
                m_Encryptiondata.LastError = 0;
                // A failed pre-check sets -200, which fails the >= 0 test below and skips the
                // encoder entirely.
                if (!m_Encryptiondata.CheckEncryptionPossible())
                    m_Encryptiondata.LastError = -200;

                if (m_Encryptiondata.LastError >= 0)
                {
                    // The using block disposes the encoder even when a step fails, the loop breaks
                    // or an exception is thrown.
                    using (PPEncoderObject encoderobject = PPApp.Instance.CreateEncoderObject())
                    {
                        log.Info("EncryptAndMailWorker encoder init");
                        // The worker itself is passed in all four places, so the encoder's
                        // callbacks come back to this object.
                        m_Encryptiondata.LastError = encoderobject.Init(this, this, this, this);
                        // Init counts 0 as success, while every later step needs a positive code:
                        // Init returning 0 goes on, but StartTask returning 0 stops the chain with
                        // LastError 0.
                        if (m_Encryptiondata.LastError >= 0)
                        {
                            log.Info("EncryptAndMailWorker encoder start task");
                            // The third argument is always false here, whereas the plain worker
                            // passes MakeSelfExtract.
                            m_Encryptiondata.LastError = encoderobject.StartTask(m_Encryptiondata.DestinationUri, m_Encryptiondata.Compress, false, m_Encryptiondata.Verify);
                            if (m_Encryptiondata.LastError > 0)
                            {
                                string sPassword = m_Encryptiondata.ResultPassword;
                                log.Info("EncryptAndMailWorker set password");
                                m_Encryptiondata.LastError = encoderobject.SetPassword(sPassword, m_Encryptiondata.PasswordType);
                                if (m_Encryptiondata.LastError > 0)
                                {
                                    m_Encryptiondata.LastError = encoderobject.SetBaseFolder(m_Encryptiondata.BaseUri);
                                    if (m_Encryptiondata.LastError > 0)
                                    {
                                        // The files added are the same OK list that is later
                                        // deleted and counted in the statistics.
                                        List<Uri> uriList = m_Encryptiondata.GetOutputFileListOk();
                                        log.Info("EncryptAndMailWorker adding files: " + uriList.Count.ToString());
                                        for (int i = 0; i < uriList.Count; i++)
                                        {
                                            m_Encryptiondata.LastError = encoderobject.AddFile(uriList[i]);
                                            // As in the plain worker, -1 from AddFile marks the run
                                            // as aborted.
                                            m_Encryptiondata.IsAborted = m_Encryptiondata.IsAborted || m_Encryptiondata.LastError == -1;
                                            // The first non-positive code stops adding, and the
                                            // code stays in LastError, so DoTask is skipped.
                                            if (m_Encryptiondata.LastError <= 0)
                                                break;
                                        }

                                        if (m_Encryptiondata.LastError > 0)
                                        {
                                            log.Info("EncryptAndMailWorker do task");
                                            m_Encryptiondata.LastError = encoderobject.DoTask();
                                            // DeInit is only reached when DoTask runs; on earlier
                                            // failures the encoder is simply disposed.
                                            encoderobject.DeInit();
                                            log.Info("EncryptAndMailWorker do task result: " + m_Encryptiondata.LastError.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Returning here leaves the method, so the reboot list handling and the final
                    // status message after the try block do not run.
                    if (CancellationPending)
                        return;

                    // Any code below 1 selects an error message, and -1 selects the user-abort
                    // text. The finish text is fixed here, before mailing, unless sending, a later
                    // step or the reboot list fails.
                    if (m_Encryptiondata.LastError < 1)
                    {
                        log.Info("EncryptAndMailWorker user aborted process");
                        sSentenceFinish = sSentenceError;
                        if (m_Encryptiondata.LastError == -1)
                            sSentenceFinish = Lang._("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
                    }
                    else
                    {
                        // Only a positive code reaches this branch, so the encryption statistic
                        // counts only finished runs.
                        MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_encrypt_files, m_Encryptiondata.GetOutputFileListOkCount(), m_Encryptiondata.GetOutputFileListOkSize());
                    }

                    // Originals go only after a successful encryption that was not aborted.
                    if (!m_Encryptiondata.IsAborted && m_Encryptiondata.LastError > 0 && m_Encryptiondata.DeleteOriginalFiles)
                    {
                        log.Info("EncryptAndMailWorker deleting original files");
                        // Both flags apply to every file and folder deleted below.
                        bool bWipeOut = m_Encryptiondata.WipeFilesChecked;
                        bool bDelayToReboot = m_Encryptiondata.RebootChecked;
                        List<Uri> uriList = m_Encryptiondata.GetOutputFileListOk();
                        int nFailedCount = 0;
                        long nFailedSize = 0;
                        // Files are deleted from the end of the OK list to its start.
                        for (int i = uriList.Count - 1; i >= 0; i--)
                        {
                            int ret = PrivacyProtector.Interop.classes.PPApp.Instance.HandleDeleteFile(uriList[i], bWipeOut, bDelayToReboot, this);
                            // A non-negative result or -2 is not recorded; any other negative code
                            // adds a problem entry.
                            if (ret < 0 && ret != -2)
                            {
                                m_Encryptiondata.AddDeleteProblemFileUri(uriList[i], bDelayToReboot);
                                nFailedCount++;
                                // The failed file's size is summed so it can be subtracted from
                                // the deletion statistic.
                                nFailedSize += Peru.System.GetFileSize(uriList[i]);
                            }
                        }
                        log.Info("EncryptAndMailWorker deleting original folders");
                        List<Uri> uriList2 = m_Encryptiondata.GetOutputFolderListOk();
                        // Folders are deleted after all files, again from the end of their list;
                        // folder failures add problem entries but do not change the counts below.
                        for (int i = uriList2.Count - 1; i >= 0; i--)
                        {
                            int ret = PrivacyProtector.Interop.classes.PPApp.Instance.HandleDeleteFolder1(uriList2[i], false, true, bDelayToReboot, this);
                            if (ret < 0 && ret != -2)
                                m_Encryptiondata.AddDeleteProblemFileUri(uriList2[i], bDelayToReboot);
                        }

                        // Example: five OK files of 500 bytes in all, one 100-byte file failing
                        // with -3, records 4 files and 400 bytes.
                        MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_delete_files, m_Encryptiondata.GetOutputFileListOkCount() - nFailedCount, m_Encryptiondata.GetOutputFileListOkSize() - nFailedSize);
                    }
                    // Mailing runs only after a positive code, so a failed or aborted encryption
                    // never sends.
                    if (m_Encryptiondata.LastError > 0)
                    {
                        log.Info("EncryptAndMailWorker preparing mail");
                        // A separate status type marks the switch from encryption to mailing.
                        handleStatusProgressMessage(Statustype.st_StartMail, 0, 0, Lang._("PrivacyProtector.wizard.SendingMail.Initialize", "Initialize mail..."));
                        // The mail is built from recipient, subject, the archive as attachment and
                        // a note text.
                        Mailer mailer = new Mailer();
                        mailer.AddTORecipient(m_Encryptiondata.ReceipientString);
                        mailer.SetSubject(m_Encryptiondata.SubjectString);
                        // The mailer takes a System.Uri, so the archive location is rebuilt from
                        // the native path of the Peru Uri, which keeps a '#' or '%' in the name.
                        System.Uri uri = new System.Uri(Peru.Pathes.UriToNativePath(m_Encryptiondata.DestinationUri));
                        mailer.AddAttachmentFile(uri);
                        // The note's placeholders are filled in order: %FOOTER% with the completed
                        // footer, then %ATTACHMENTS% with the archive name.
                        string sNote = Lang._("PrivacyProtector.pictureEmail.note", "Your e-mail is ready to be sent including the following attachments:\n\n%ATTACHMENTS%\nPlease note: To protect against computer viruses, e-mail programs may prevent sending or receiving certain types of file attachments. Check your e-mail security settings to determine how attachments are handled.%FOOTER%");
                        string footer = "\n\n\n------------\n";
                        footer += Lang._("PrivacyProtector.Emailfooter", "The attachment was encrypted with %PRODUCTNAME%.\nYou can download it for free at %LINK%");
                        // The footer's own placeholders are replaced before it is put into the
                        // note.
                        footer = footer.Replace("%PRODUCTNAME%", Codeman.ApplicationName);
                        footer = footer.Replace("%LINK%", "http://www.pelmerel.com/privacy-protector");
                        sNote = sNote.Replace("%FOOTER%", footer);

                        // Only the file name of the archive goes into the note, not its folder.
                        string name = m_Encryptiondata.DestinationUri.Filename;
                        sNote = sNote.Replace("%ATTACHMENTS%", name);
                        mailer.SetNote(sNote);
                        // If cancellation arrives here, no mail is sent and LastError and the
                        // finish text keep their earlier values.
                        if (!CancellationPending)
                        {
                            // Send signals success with 0, so after a sent mail LastError holds 0,
                            // while a positive code is success for the encoder steps; the finish
                            // text set earlier stays.
                            m_Encryptiondata.LastError = mailer.Send();
                            if (m_Encryptiondata.LastError != 0)
                            {
                                log.Error("EncryptAndMailWorker could not send mail: " + m_Encryptiondata.LastError.ToString());
                                sSentenceFinish = Lang._("PrivacyProtector.wizard.StatusPage.MailError.CouldNotBeSent", "The mail could not be sent");
                                // The raw send code is logged first, then replaced by -500.
                                m_Encryptiondata.LastError = -500;
                            }
                            else
                            {
                                // The mail statistic records one file with the archive's size.
                                long fileSize = Peru.System.GetFileSize(m_Encryptiondata.DestinationUri);
                                MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_mail_files, 1, fileSize);
                            }
                            log.Info("Result of sending email: " + m_Encryptiondata.LastError.ToString());
                        }
                    }
                }

            }
            catch (Exception e1)
            {
                // Any exception from the steps above is logged, sets -300 and the error text;
                // steps after the throw point are skipped.
                log.Exception(e1);
                m_Encryptiondata.LastError = -300;
                sSentenceFinish = sSentenceError;
            }

            // Like the plain worker, this runs even after an exception, and on failure it sets
            // -555 and the error text.
            int iRetValue = m_Encryptiondata.HandleDeleteDelayToRebootFiles();
            // -555 replaces whatever code the run had, including a successful one.
            if (iRetValue < 0)
            {
                log.Error("EncryptAndMailWorker - could not prepare files to delete for next reboot");
                m_Encryptiondata.LastError = -555;
                sSentenceFinish = sSentenceError;
            }

            // The 1 and 1 arguments report a completed run, whatever its outcome.
            handleStatusProgressMessage(Statustype.st_FinishedMail, 1, 1, sSentenceFinish);
        }
        #region *** IDeleteProgressHandler ***
        /// <summary>
        /// Deletion progress is ignored; the return value is always 0.
        /// </summary>
        public int UpdateDeletionProgress(DeleteStatustype state, String sActualFileName, double fValue)
        {
            return 0;
        }
        #endregion
        #region IDeleteFileOnRebootCallbackMessageHandler Members
        /// <summary>
        /// The native path from the callback is turned into a Uri and recorded as a problem entry
        /// flagged for reboot.
        /// </summary>
        public void HandleDelayFileToReboot(string sFileUri)
        {
            m_Encryptiondata.AddDeleteProblemFileUri(Pathes.NativePathToUri(sFileUri), true);
        }
        #endregion
    }

    /// <summary>
    /// background worker class to do the encryption
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class EncryptingBackgroundWorker : CryptingBackgroundWorker, IDeleteProgressHandler, IDeleteFileOnRebootCallbackMessageHandler
    {
        /// <summary>
        /// One logger per class, separate from the mail worker's.
        /// </summary>
        static readonly private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private EncryptionData m_Encryptiondata;
        /// <summary>
        /// Set only by the constructor; when true, originals are never deleted, whatever
        /// DeleteOriginalFiles says.
        /// </summary>
        private bool m_dontDeleteAnyFiles;
        /// <summary>
        /// Like the mail worker, the same data object goes to the base class.
        /// </summary>
        public EncryptingBackgroundWorker(EncryptionData data, bool bDontDeleteAnyFiles) : base(data)
        {
            m_dontDeleteAnyFiles = bDontDeleteAnyFiles;
            m_Encryptiondata = data;
            this.DoWork += new DoWorkEventHandler(EncryptingBackgroundWorker_DoWork);
        }


        private void EncryptingBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reset so that only an AddFile result of -1 in this run can block deletion.
            m_Encryptiondata.IsAborted = false;
            if (CancellationPending)
                return;
            // The message key differs from the mail worker's, though the default text is the same.
            handleStatusProgressMessage(Statustype.st_InitializeEncoder, 0, 0, Lang._("PrivacyProtector.wizard.Encryption.Initialize", "Initialize encryption..."));
            try
            {
                // Problem entries from earlier runs are dropped before deletion can add new ones.
                m_Encryptiondata.CleanDeleteFileProblemList();
                log.Info("EncryptWorker starting");
                m_Encryptiondata.LastError = 0;
                if (!m_Encryptiondata.CheckEncryptionPossible())
                    m_Encryptiondata.LastError = -200;

                if (m_Encryptiondata.LastError >= 0)
                {
                    // Disposal runs on every exit from this block, including a break or an
                    // exception.
                    using (PPEncoderObject encoderobject = PPApp.Instance.CreateEncoderObject())
                    {
                        log.Info("EncryptWorker encoder init");
                        // The worker is passed in all four places, so the encoder's callbacks
                        // reach this object.
                        m_Encryptiondata.LastError = encoderobject.Init(this, this, this, this);
                        // Init passes with 0, unlike the later steps, which need a positive code
                        // to continue.
                        if (m_Encryptiondata.LastError >= 0)
                        {
                            log.Info("EncryptWorker encoder start task");
                            // Unlike the mail worker, the self-extract flag comes from the data
                            // object.
                            m_Encryptiondata.LastError = encoderobject.StartTask(m_Encryptiondata.DestinationUri, m_Encryptiondata.Compress, m_Encryptiondata.MakeSelfExtract, m_Encryptiondata.Verify);
                            if (m_Encryptiondata.LastError > 0)
                            {
                                string sPassword = m_Encryptiondata.ResultPassword;
                                log.Info("EncryptWorker encoder set password");
                                m_Encryptiondata.LastError = encoderobject.SetPassword(sPassword, m_Encryptiondata.PasswordType);
                                if (m_Encryptiondata.LastError > 0)
                                {
                                    m_Encryptiondata.LastError = encoderobject.SetBaseFolder(m_Encryptiondata.BaseUri);
                                    if (m_Encryptiondata.LastError > 0)
                                    {
                                        List<Uri> uriList = m_Encryptiondata.GetOutputFileListOk();

                                        log.Info("EncryptWorker encoder adding files: " + uriList.Count.ToString());
                                        // Each file is added in list order until one returns a
                                        // non-positive code, which stays in LastError.
                                        for (int i = 0; i < uriList.Count; i++)
                                        {
                                            m_Encryptiondata.LastError = encoderobject.AddFile(uriList[i]);
                                            m_Encryptiondata.IsAborted = m_Encryptiondata.IsAborted || m_Encryptiondata.LastError == -1;
                                            if (m_Encryptiondata.LastError <= 0)
                                                break;
                                        }

                                        // DoTask and DeInit run only when every file was added.
                                        if (m_Encryptiondata.LastError > 0)
                                        {
                                            log.Info("EncryptWorker encoder do task");
                                            m_Encryptiondata.LastError = encoderobject.DoTask();
                                            log.Info("EncryptWorker encoder do task result: " + m_Encryptiondata.LastError.ToString());
                                            // DeInit follows DoTask and its logging; failure paths
                                            // before DoTask leave cleanup to disposal.
                                            encoderobject.DeInit();
                                        }
                                    }
                                }
                            }
                        }

                    }
                    // Codes of 0 and below are logged as errors here; the exception path below
                    // logs separately.
                    if (m_Encryptiondata.LastError <= 0)
                        log.Error("EncryptWorker error: " + m_Encryptiondata.LastError.ToString());

                    // The encryption statistic counts the whole OK list only after success.
                    if (m_Encryptiondata.LastError >= 1)
                    {
                        MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_encrypt_files, m_Encryptiondata.GetOutputFileListOkCount(), m_Encryptiondata.GetOutputFileListOkSize());
                    }
                    // Originals are removed only if the run was not aborted, the encryption succeeded,
                    // the user asked for deletion, and the caller did not suppress deletion with
                    // bDontDeleteAnyFiles.
                    if (!m_Encryptiondata.IsAborted && m_Encryptiondata.LastError > 0 && m_Encryptiondata.DeleteOriginalFiles && !m_dontDeleteAnyFiles) // delete originals
                    {
                        bool bWipeOut = m_Encryptiondata.WipeFilesChecked;
                        bool bDelayToReboot = m_Encryptiondata.RebootChecked;
                        // The deletion reuses the list that was encrypted, from its last entry to
                        // its first.
                        List<Uri> uriList = m_Encryptiondata.GetOutputFileListOk();
                        int nFailedCount = 0;
                        long nFailedSize = 0;
                        log.Info("EncryptWorker encoder delete files: " + uriList.Count.ToString());
                        for (int i = uriList.Count - 1; i >= 0; i--)
                        {
                            int ret = PrivacyProtector.Interop.classes.PPApp.Instance.HandleDeleteFile(uriList[i], bWipeOut, bDelayToReboot, this);
                            // Negative results other than -2 become problem entries and are
                            // counted as failed.
                            if (ret < 0 && ret != -2)
                            {
                                m_Encryptiondata.AddDeleteProblemFileUri(uriList[i], bDelayToReboot);
                                nFailedCount++;
                                // The failed file's size is subtracted later from the deletion
                                // statistic.
                                nFailedSize += Peru.System.GetFileSize(uriList[i]);
                            }
                        }

                        // Folders follow the files, in reverse list order; their failures are
                        // recorded but not counted.
                        List<Uri> uriList2 = m_Encryptiondata.GetOutputFolderListOk();
                        log.Info("EncryptWorker encoder delete folders: " + uriList2.Count.ToString());
                        for (int i = uriList2.Count - 1; i >= 0; i--)
                        {
                            int ret = PrivacyProtector.Interop.classes.PPApp.Instance.HandleDeleteFolder1(uriList2[i], false, true, bDelayToReboot, this);
                            if (ret < 0 && ret != -2)
                                m_Encryptiondata.AddDeleteProblemFileUri(uriList2[i], bDelayToReboot);
                        }

                        // The deletion statistic counts the files of the OK list that were deleted
                        // or handed on for deletion at reboot.
                        MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_delete_files, m_Encryptiondata.GetOutputFileListOkCount() - nFailedCount, m_Encryptiondata.GetOutputFileListOkSize() - nFailedSize);
                    }
                }

            }
            catch (Exception e1)
            {
                log.Exception(e1);
                // An exception sets -300; the reboot handling below still runs.
                m_Encryptiondata.LastError = -300;
            }
            // This runs after both the normal path and an exception.
            int iRetValue = m_Encryptiondata.HandleDeleteDelayToRebootFiles();
            if (iRetValue < 0)
            {
                log.Error("EncryptWorker - could not prepare files to delete for next reboot");
                // -555 overwrites any earlier code, so a successful encryption then ends with the
                // error text.
                m_Encryptiondata.LastError = -555;
            }

            // The text is chosen after the reboot handling, so -300 and -555 both lead to the
            // error message.
            string sSentenceFinish = Lang._("PrivacyProtector.wizard.Encryption.YourDataIsSecurelyEncrypted", "Your data is now encrypted securely.");
            // Any code below 1 gives an error message, as a step of the chain that returns 0 has
            // failed.
            if (m_Encryptiondata.LastError < 1)
            {
                sSentenceFinish = Lang._("PrivacyProtector.wizard.Encryption.FinishedError", "Encryption finished with error.");
                if (m_Encryptiondata.LastError == -1)
                    sSentenceFinish = Lang._("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
            }

            // The final status uses the encoder type, not the mail one, with 1 and 1 as progress
            // values.
            handleStatusProgressMessage(Statustype.st_FinishedEncoder, 1, 1, sSentenceFinish);
        }

        #region *** IDeleteProgressHandler ***
        /// <summary>
        /// Deletion progress is not shown; 0 is always returned.
        /// </summary>
        public int UpdateDeletionProgress(DeleteStatustype state, String sActualFileName, double fValue)
        {
            return 0;
        }
        #endregion
        #region IDeleteFileOnRebootCallbackMessageHandler Members

        /// <summary>
        /// The native path is converted to a Uri and stored as a problem entry flagged for reboot.
        /// </summary>
        public void HandleDelayFileToReboot(string sFileUri)
        {
            m_Encryptiondata.AddDeleteProblemFileUri(Pathes.NativePathToUri(sFileUri), true);
        }

        #endregion
    }
}
