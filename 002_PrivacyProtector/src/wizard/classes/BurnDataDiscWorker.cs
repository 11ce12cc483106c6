/*
 * Background worker that erases a non-empty destination disc when it can, then writes the archive
 * file to it as a data disc. After that it optionally deletes the source files and folders, and
 * the archive itself. Progress from the eraser and the writer is forwarded through
 * BurnProgressCallback, and that handler's return value goes back to the library. Outcomes are
 * reported through the data object: LastError -100 for a write failure, -555 when deletion on
 * reboot could not be prepared, and a list of files that could not be deleted.
 */
using Adav2.Interop;
using Adav2.Interop.Interfaces;
using Adav2.Interop.Types;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Peru;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard.classes
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class BurnDataDiscWorker : AshBackgroundWorker, IDeleteProgressHandler
    {
        /// <summary>
        /// The returned bool is handed back to the library's progress callback unchanged.
        /// </summary>
        public delegate bool BurnProgressCallbackEventHandler(object sender, Actions action, double progress);
        public event BurnProgressCallbackEventHandler BurnProgressCallback;

        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        EncryptionBurnDiscData m_data;

        /// <summary>
        /// Only chooses which wording the erase handler logs.
        /// </summary>
        private bool eraseDisc;


        public BurnDataDiscWorker(EncryptionBurnDiscData data)
        {
            m_data = data;

            // Cancellation support is what allows CancelAsync in data_PropertyChanged.
            WorkerSupportsCancellation = true;

            DoWork += new DoWorkEventHandler(BurnDataDiscWorker_DoWork);
        }

        /// <summary>
        /// Library exceptions are logged and not rethrown, so DoWork goes on to the write step
        /// after a failed or cancelled erase.
        /// </summary>
        void BurnDataDiscWorker_HandleEraseDisc()
        {
            EraseProject project = null;
            DiscEraser eraser = null;
            try
            {
                log.Info("Burndatadiscworker - erase disc");

                project = new EraseProject();

                project.SetDestDisc(m_data.SelectedDestinationDrive.Disc);
                eraser = new DiscEraser(project);
                eraser.ProgressCallback += new ProgressCallbackHandler(burn_ProgressCallback);
                // The tray stays closed, because the write step uses the same disc next.
                eraser.OpenTray = false;

                eraser.Erase();
                log.Info("AdavHelper - Erasing: done");
                log.Info("AdavHelper - Erasing: reload drive");
                // Reloads the drive so the disc state reflects the erase before the write project
                // uses it.
                m_data.SelectedDestinationDrive.BaseDrive.Reload();

            }
            catch (ADAVException e)
            {
                if (e.ErrorCode == Results.Canceled)
                {
                    if (eraseDisc)
                    {
                        log.Info("BurnDataDiscWorker - Erasing: aborted by user");
                    }
                    else
                    {
                        log.Info("BurnDataDiscWorker - Writing: aborted by user");
                    }
                }
                else
                {
                    if (eraseDisc)
                    {
                        log.Error("BurnDataDiscWorker - Erasing exception");
                    }
                    else
                    {
                        log.Error("BurnDataDiscWorker - Writing exception");
                    }
                    log.Exception(e);
                    log.Error(ADAV.LogText);
                }
            }
            finally
            {
                // Unsubscribing in finally drops the progress handler on every path out of the
                // method.
                if (eraser != null)
                {
                    eraser.ProgressCallback -= new ProgressCallbackHandler(burn_ProgressCallback);
                }

                eraser = null;
                project = null;
            }
        }
        void BurnDataDiscWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            log.Info("BurnDataDiscWorker_DoWork started");

            // The abort flag is reset at the start of each run, so an abort from an earlier run
            // does not stop this one.
            m_data.IsAborted = false;


            if (base.CancellationPending) return;

            // first we must format the disc if needed.
            if (!m_data.SelectedDestinationDrive.Disc.IsEmpty)
            {
                if (m_data.SelectedDestinationDrive.Disc.IsErasable)
                {
                    BurnDataDiscWorker_HandleEraseDisc();
                }
                else
                {
                    // A disc that cannot be erased is only logged; the write is still attempted.
                    log.Error("Burndatadiscworker - disc not erasable");
                }
            }

            // and then we write the image on the disc
            if (base.CancellationPending) return;

            DataDiscProject project = null;
            DiscWriter writer = null;
            try
            {
                log.Info("AdavHelper - start writing disc");

                project = new DataDiscProject();
                project.WriteMode = Adav2.Interop.Constants.DefaultDataBurnOptions.WriteMode;
                project.UDFVersion = Adav2.Interop.Constants.DefaultDataBurnOptions.UDFVersion;

                project.SetDestDisc(m_data.SelectedDestinationDrive.Disc);
                project.SetWriteSpeed(
                    m_data.SelectedDestinationDrive.SelectedDriveSpeed.Speed,
                    m_data.SelectedDestinationDrive.SelectedDriveSpeed.DriveSpeedUnits);

                project.VirtualDisc.Title = m_data.DiscTitle;
                // The archive is the only file on the disc and is placed in the root under its own
                // file name.
                project.VirtualDisc.RootFolder.AddFile(Pathes.UriToNativePath(m_data.DestinationUri), m_data.DestinationUri.Filename);

                writer = new DiscWriter(project);
                writer.FinalizePolicy = true;
                writer.ProgressCallback += new ProgressCallbackHandler(burn_ProgressCallback);

                writer.Write();
                log.Info("AdavHelper - Writing: done");

                // The archive size feeds the burn statistic, which records one file of that size.
                long ilDestFileSize = Peru.System.GetFileSize(m_data.DestinationUri);

                MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_burn_files, 1, ilDestFileSize);

                // The problem list is cleared first, so it holds only failures from this run.
                m_data.CleanDeleteFileProblemList();

                // Deletion is skipped after an abort, or when the user did not ask for it.
                if (!m_data.IsAborted && m_data.DeleteOriginalFiles)
                {
                    bool bWipe = m_data.WipeFilesChecked;
                    bool bReboot = m_data.RebootChecked;

                    // Delete files
                    List<Peru.Uri> aFiles = m_data.GetOutputFileListOk();
                    int nFailedCount = 0;
                    long nFailedSize = 0;
                    log.Info("EncryptWorker encoder delete files: " + aFiles.Count);
                    // Walks backwards; results below zero other than -2 count as problems. With
                    // reboot chosen, failures go to the reboot list and are not counted as failed.
                    for (int i = aFiles.Count - 1; i >= 0; --i)
                    {
                        int iResult = PPApp.Instance.HandleDeleteFile(aFiles[i], bWipe, bReboot, this);
                        if (iResult < 0 && iResult != -2)
                        {
                            m_data.AddDeleteProblemFileUri(aFiles[i], bReboot);
                            if (!bReboot)
                            {
                                nFailedCount++;
                                nFailedSize += Peru.System.GetFileSize(aFiles[i]);
                            }
                        }
                    }
                    // Delete folders
                    List<Peru.Uri> aFolders = m_data.GetOutputFolderListOk();
                    log.Info("EncryptWorker encoder delete folders: " + aFolders.Count);
                    for (int i = aFolders.Count - 1; i >= 0; --i)
                    {
                        int iResult = PPApp.Instance.HandleDeleteFolder1(aFolders[i], false, true, bReboot, this);
                        if (iResult < 0 && iResult != -2)
                        {
                            m_data.AddDeleteProblemFileUri(aFolders[i], bReboot);
                        }
                    }
                    // Records the successfully deleted share. For example, 10 files totalling 50
                    // MB with 2 failures totalling 8 MB record 8 files and 42 MB. Failed folders
                    // do not change these counts.
                    MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_delete_files, m_data.GetOutputFileListOkCount() - nFailedCount, m_data.GetOutputFileListOkSize() - nFailedSize);
                }

                if (m_data.DeleteArchiveAfterBurn)
                {
                    // The archive is deleted with wipe on and reboot off, so a failure is recorded
                    // only as a problem file.
                    int iResult = PPApp.Instance.HandleDeleteFile(m_data.DestinationUri, true, false, this);
                    if (iResult < 0 && iResult != -2)
                    {
                        m_data.AddDeleteProblemFileUri(m_data.DestinationUri, false);
                    }
                }

            }
            catch (ADAVException ex)
            {
                // A cancel is logged without setting an error code, so only other library errors
                // set -100.
                if (ex.ErrorCode == Results.Canceled)
                {
                    log.Error("BurnAudioCDWorker - Writing: aborted by user");
                }
                else
                {
                    log.Error("BurnAudioCDWorker - Writing exception");
                    log.Exception(ex);
                    log.Error(ADAV.LogText);
                    m_data.LastError = -100;
                }
            }
            finally
            {
                if (writer != null)
                {
                    writer.ProgressCallback -= new ProgressCallbackHandler(burn_ProgressCallback);
                }
                project = null;
                writer = null;
            }
            // Runs after every write outcome, including a cancel or failure. A negative result
            // replaces any -100 with -555.
            int iResultCodeHandleDelete = m_data.HandleDeleteDelayToRebootFiles();
            if (iResultCodeHandleDelete < 0)
            {
                log.Error("BurnAudioCDWorker - could not prepare files to delete for next reboot");
                m_data.LastError = -555;
            }

            log.Info("BurnDataDiscWorker_DoWork -finished");
        }

        /// <summary>
        /// When the data object reports IsAborted changing to true, CancelAsync sets
        /// CancellationPending, which DoWork checks before the erase and before the write.
        /// </summary>
        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PrivacyProtector.wizard.classes.WizardBaseData.IsAbortedPropertyName
                && m_data.IsAborted == true)
            {
                CancelAsync();
            }
        }

        private bool burn_ProgressCallback(Actions action, double progress)
        {
            // Without a subscriber, the library is always told to continue.
            return BurnProgressCallback != null ? BurnProgressCallback(this, action, progress) : true;
        }

        /// <summary>
        /// Ignores every deletion progress update and always returns 0.
        /// </summary>
        public int UpdateDeletionProgress(DeleteStatustype state, String sActualFileName, double fValue)
        {
            return 0;
        }
    }
}
