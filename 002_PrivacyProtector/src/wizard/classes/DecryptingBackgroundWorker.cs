/*
 * Decrypts one source file into a destination folder on a background thread. DoWork validates the
 * DecryptionData and creates a decoder object, initialising it with this worker as all five
 * callback handlers. It runs DoTask with the source URI, password, password type and destination
 * folder, then schedules reboot deletions and picks a localized result text from LastError. That
 * text is reported through an st_FinishedEncoder status, and all status and message traffic goes
 * through the events inherited from CryptingBackgroundWorker.
 */
using System;
using System.ComponentModel;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows.Forms;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class DecryptingBackgroundWorker : CryptingBackgroundWorker, PrivacyProtector.Interop.classes.IWrongPasswordHandler,
        PrivacyProtector.Interop.classes.IDeleteFileOnRebootCallbackMessageHandler
    {

        private DecryptionData m_Decryptiondata;
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public DecryptingBackgroundWorker(DecryptionData data)
            : base(data)
        {
            m_Decryptiondata = data;
            this.DoWork += DecryptingBackgroundWorker_DoWork;
        }

        void DecryptingBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Clears an abort flag left from an earlier run; the setter also raises
            // PropertyChanged.
            m_Decryptiondata.IsAborted = false;

            // An early cancel returns before both the initial status and the final result message,
            // so the UI receives neither.
            if (CancellationPending) return;
            handleStatusProgressMessage(PrivacyProtector.Interop.classes.Statustype.st_InitializeEncoder, 0, 0,
                Ash_Lang2.Interop.Lang.@_("PrivacyProtector.wizard.Decrypting.Initialize", "Initialize decryption..."));


            log.Info("DecryptingWorker starting");

            try
            {
                // Empties both problem lists and, on the next step, resets LastError, so nothing
                // from a previous run carries into this one.
                m_Decryptiondata.CleanDeleteFileProblemList();

                m_Decryptiondata.LastError = 0;

                // Failed validation sets -200 and skips the decoder, but the reboot handling and
                // result message below still run.
                if (!m_Decryptiondata.Check())
                {
                    m_Decryptiondata.LastError = -200;
                }

                if (m_Decryptiondata.LastError >= 0)
                {
                    // The using block disposes the decoder even when Init or DoTask fails or
                    // throws.
                    using (PrivacyProtector.Interop.classes.PPDecoderObject pPD = PrivacyProtector.Interop.classes.PPApp.Instance.CreateDecoderObject())
                    {
                        log.Info("DecryptingWorker init");
                        // A negative Init result skips DoTask and stays as the final error code.
                        m_Decryptiondata.LastError = pPD.Init(this, this, this, this, this);

                        if (m_Decryptiondata.LastError >= 0)
                        {
                            log.Info("DecryptingWorker doTask");

                            string password = m_Decryptiondata.ResultPassword;

                            m_Decryptiondata.LastError = pPD.DoTask(m_Decryptiondata.SourceFileUri, password, m_Decryptiondata.PasswordType, m_Decryptiondata.DestinationFolderUri);

                            log.Info("DecryptingWorker Task ended - result: " + m_Decryptiondata.LastError.ToString());

                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception becomes -300; the block that follows runs afterwards regardless.
                m_Decryptiondata.LastError = -300;
            }
            {
                // This bare block runs after the try in every case, so reboot scheduling,
                // statistics and the result text happen for success, error and exception alike.
                int result = m_Decryptiondata.HandleDeleteDelayToRebootFiles();

                if (result < 0)
                {
                    log.Error("DecryptingWorker - could not prepare files to delete for next reboot");
                    // A scheduling failure replaces even a successful result, so the run is
                    // reported as an error.
                    m_Decryptiondata.LastError = -555;
                }

                string sResult = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.wizard.Decrypting.FinishedSuccess", "Decryption finished successfully.");

                if (m_Decryptiondata.LastError < 0)
                {
                    log.Error("DecryptingWorker error: " + m_Decryptiondata.LastError.ToString());

                    sResult = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.wizard.Decrypting.FinishedError", "Decryption was terminated with an error.");
                    // Only -1 gets the aborted-by-user text; every other negative code, e.g. -200
                    // or -300, keeps the generic error text.
                    if (m_Decryptiondata.LastError == -1)
                    {
                        sResult = Ash_Lang2.Interop.Lang.@_("PrivacyProtector.wizard.AbortedByUser", "Process aborted by user.");
                    }
                }
                else
                {
                    // On success the decrypt statistic gets a count of one plus the source file's
                    // size.
                    long lSize = Peru.System.GetFileSize(m_Decryptiondata.SourceFileUri);
                    
                    MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_decrypt_files, 1, lSize);
                }


                // The status page shows the result text whatever the outcome.
                handleStatusProgressMessage(PrivacyProtector.Interop.classes.Statustype.st_FinishedEncoder, 1, 1, sResult);


                log.Info("DecryptingWorker ended");
            }

        }

        /// <summary>
        /// Called by the decoder for each file that must wait for a restart; it is queued as a URI
        /// in the shared reboot list.
        /// </summary>
        public void HandleDelayFileToReboot(string sFileUri)
        {
            m_Decryptiondata.AddDeleteProblemFileUri(Peru.Pathes.NativePathToUri(sFileUri), true);

        }
    }
}
