/*
 * Runs a system clean on a background thread and records its outcome in the shared
 * CleanSystemData. DoWork empties the data object's delete-problem lists and passes itself as all
 * three callback handlers to the cleaner object's DoClean. It stores the result in LastError,
 * updates the clean statistic when items were found, and then asks the data object to schedule
 * reboot-time deletions. Each callback method forwards the native request to its event and returns
 * a neutral value when nothing is subscribed. Files that cannot be deleted immediately arrive
 * through HandleDelayFileToReboot and stay in the data object until that final step.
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
    public class CleanSystemBackgroundWorker : Common.AshBackgroundWorker,
        PrivacyProtector.Interop.classes.ICleanCallbackMessageHandler,
        PrivacyProtector.Interop.classes.IUpdateStateMessageHandler,
        PrivacyProtector.Interop.classes.IDeleteFileOnRebootCallbackMessageHandler
    {

        /// <summary>
        /// Carries the cleaner object into DoWork through DoWorkEventArgs.Argument; a null or
        /// differently typed argument throws inside the try there and ends as error -100.
        /// </summary>
        public struct StartParams
        {
            public PrivacyProtector.Interop.classes.PPCleanerAppObject cleanerAppObject;
        }

        // delegates and event handler
        public delegate int UpdateObjectProgressStateEventHandler(object sender, PrivacyProtector.Interop.classes.CleanerState state, int nUniqueId, string sText, double fValue, int nCount);
        public event UpdateObjectProgressStateEventHandler UpdateObjProgressState;

        public delegate bool ObjectCleanEnabledEventHandler(object sender, int nUniqueId);
        public event ObjectCleanEnabledEventHandler ObjectCleanEnabled;

        public delegate int UpdateObjectCleanStateEventHandler(object sender, int nUniqueId, PrivacyProtector.Interop.classes.CleanerResult nResult);
        public event UpdateObjectCleanStateEventHandler UpdateObjCleanState;




        private CleanSystemData m_data;

        public CleanSystemBackgroundWorker(CleanSystemData data)
        {
            m_data = data;

            this.WorkerSupportsCancellation = true;

            this.DoWork += CleanSystemBackgroundWorker_DoWork;
        }
        /// <summary>
        /// Requests cancellation only when the data object reports an IsAborted change and the flag
        /// is now true; other properties and a reset to false are ignored.
        /// </summary>
        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
            {
                if (m_data.IsAborted)
                {
                    CancelAsync();
                }
            }
        }


        /// <summary>
        /// Returns the subscriber's answer to the cleaner, or 0 when no handler is attached.
        /// </summary>
        public int UpdateObjectProgressState(PrivacyProtector.Interop.classes.CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
        {
            if (UpdateObjProgressState != null)
            {
                return UpdateObjProgressState(this, state, nUniqueId, sText, fValue, nCount);
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Same forwarding pattern as the progress callback: the subscriber's return value goes
        /// back to the cleaner, 0 without a subscriber.
        /// </summary>
        public int UpdateObjectCleanState(int nUniqueId, PrivacyProtector.Interop.classes.CleanerResult nResult)
        {
            if (UpdateObjCleanState != null)
            {
                return UpdateObjCleanState(this, nUniqueId, nResult);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns true only when a subscriber exists and answers true, so an unsubscribed worker
        /// reports every object as disabled.
        /// </summary>
        public bool IsObjectCleanEnabled(int nUniqueId)
        {
            if (ObjectCleanEnabled != null)
            {
                if (ObjectCleanEnabled(this, nUniqueId)) return true;
            }

            return false;
        }
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        void CleanSystemBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            log.Info("CleanSystemBackgroundWorker_DoWork - started");
            // Clears an abort flag left from an earlier run; the setter also raises
            // PropertyChanged.
            m_data.IsAborted = false;

            // An early cancel returns before any cleaning, and the reboot handling at the end is
            // skipped too.
            if (CancellationPending) return;

            try
            {
                // Empties both delete-problem lists so only files reported during this run are
                // handled at the end.
                m_data.CleanDeleteFileProblemList();

                // LastError is not reset in this method, so a negative value left by earlier code
                // skips the clean and is only logged below.
                if (m_data.LastError >= 0)
                {

                    log.Info("CleanSystemWorker - start cleaning process");

                    StartParams sp = (StartParams)e.Argument;
                    PrivacyProtector.Interop.classes.PPCleanerAppObject m_cleanerObject = sp.cleanerAppObject;

                    int nTotalFoundCount = 0;

                    // nTotalFoundCount is filled by the cleaner through the ref parameter and
                    // feeds the statistic below.
                    m_data.LastError = m_cleanerObject.DoClean(this, this, this, ref nTotalFoundCount);

                    log.Info("CleanSystemWorker - ended cleaning process result: " + m_data.LastError.ToString());

                    // Only successful runs that found something are counted, e.g. result 0 with 12
                    // found adds 12; a negative result or 0 found adds nothing.
                    if ((m_data.LastError >= 0) && (nTotalFoundCount > 0))
                    {
                        MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_clean_system, nTotalFoundCount, 0);
                    }
                }

                if (m_data.LastError < 0)
                {
                    log.Error("CleanSystemWorker - data error: " + m_data.LastError.ToString());
                }

            }
            catch (Exception)
            {
                // Any exception during the clean becomes error code -100; execution continues to
                // the reboot handling below.
                m_data.LastError = -100;
                log.Error("CleanSystemWorker - data error: " + m_data.LastError.ToString());
            }

            // Runs after success, failure or exception alike, so files queued by
            // HandleDelayFileToReboot are still offered for deletion at reboot.
            int result = m_data.HandleDeleteDelayToRebootFiles();

            if (result < 0)
            {
                log.Error("CleanSystemWorker - could not prepare files to delete for next reboot");
                // A scheduling failure replaces any earlier result with -555 and also marks the
                // run aborted.
                m_data.LastError = -555;
                m_data.IsAborted = true;
            }


            log.Info("CleanSystemBackgroundWorker_DoWork - ended");
        }


        /// <summary>
        /// Called by the cleaner for each file that must wait for a restart; the native path is
        /// turned into a URI and queued in the reboot list that HandleDeleteDelayToRebootFiles
        /// consumes.
        /// </summary>
        public void HandleDelayFileToReboot(string sFileUri)
        {
            m_data.AddDeleteProblemFileUri(Peru.Pathes.NativePathToUri(sFileUri), true);

        }
    }
}
