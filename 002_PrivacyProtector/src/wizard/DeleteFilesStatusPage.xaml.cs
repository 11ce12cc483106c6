/*
 * Runs the status page of the secure delete wizard in two background stages that share a
 * DeleteFileData. OnEnter starts a FileCollectorBackgroundWorker, which reports the file count and
 * size. When it finishes, the user is asked to confirm, and only a Yes starts a
 * DeleteFilesBackgroundWorker, which reports each file and progress section. Worker callbacks
 * reach the UI through the Dispatcher, and stopping is a single IsAborted flag in the data that
 * the callbacks read back. A non-null worker field means its stage is still running, so
 * CanLeavePage refuses; every finishing path clears the field and raises ProgressChange with End.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Ash_Lang2.Interop;
using PrivacyProtector.classes;
using PrivacyProtector.wizard.classes;

using Common;
using Common.Wizard.Interfaces;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector.wizard
{
    public partial class DeleteFilesStatusPage : System.Windows.Controls.UserControl, IAbortableWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private DeleteFileData m_data;

        /// <summary>
        /// Set while the wipe stage runs and cleared on completion or when the user declines;
        /// CanLeavePage refuses while it is set.
        /// </summary>
        private DeleteFilesBackgroundWorker m_DeleteBackgroundWorker;
        /// <summary>
        /// Set in OnEnter and cleared in m_FileCollectorWorker_WorkerFinished.
        /// </summary>
        private FileCollectorBackgroundWorker m_FileCollectorWorker;

        //fortschrittsanzeige
        private double m_fStartValue;
        /// <summary>
        /// With m_fStartValue, this maps a section's progress fraction onto the bar as fraction *
        /// factor + start; the defaults 0 and 100 turn 0.25 into 25.
        /// </summary>
        private double m_fFactor;

        public DeleteFilesStatusPage(DeleteFileData data)
        {
            m_fStartValue = 0.0;
            m_fFactor = 100.0;

            m_data = data;

            DataContext = data;

            InitializeComponent();

			// The label exists only after InitializeComponent, so it is cleared here.
			ActionLabel.Content = "";
		}

        /// <summary>
        /// Reads IsAborted on the UI thread; Invoke blocks the worker until the read is done, and
        /// the initial true is always overwritten.
        /// </summary>
        bool DeleteFilesBackgroundWorker_GetCancel()
        {
            bool bResult = true;

            this.Dispatcher.Invoke(new Action(delegate()
            {
                bResult = m_data.IsAborted;
            }));

            return bResult;
        }

        public bool IsAborted
        {
            get { return m_data.IsAborted; }
        }

        /// <summary>
        /// Sets the range of the next section: with start 50 and factor 25, a reported 0.4 puts the
        /// bar at 0.4 * 25 + 50 = 60.
        /// </summary>
        void DeleteFilesBackgroundWorker_SwitchProgressSectionCallback(object sender, double fStartValue, double fFactor)
        {
            m_fStartValue = fStartValue;
            m_fFactor = fFactor;
        }

        /// <summary>
        /// Returns true to let the worker go on and false once the user has aborted. A state not
        /// named here leaves the status text empty, so the label keeps its last text.
        /// </summary>
        bool DeleteFilesBackgroundWorker_DeleteProgressCallback(object sender, DeleteStatustype state, string sFileName, double fProgress)
        {

            // BeginInvoke queues the label and bar update without waiting. The return value only
            // says whether to go on, based on IsAborted, which is read synchronously afterwards.
            // The section in force now is kept for the queued update.
            double fFactor = m_fFactor, fStartValue = m_fStartValue;
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                string sStatusString = "";

                if (state == DeleteStatustype.dst_UseFileAsStateText)
                {
                    sStatusString = sFileName;
                }
                else if (state == DeleteStatustype.dst_wipe)
                {
                    sStatusString = Lang._("PrivacyProtector.wizard.WipeFile.Name", "Wiping file '%NAME%'");
                }
                else if (state == DeleteStatustype.dst_delete)
                {
                    sStatusString = Lang._("PrivacyProtector.wizard.DeleteFile.Name", "Deleting file '%NAME%'");
                }

                // Only the file name part of the path is shown; if the path has none, the template
                // gets an empty name.
                Peru.Uri uri = Peru.Pathes.NativePathToUri(sFileName);
                string fileName = "";
                if (uri.HasFilename)
                    fileName = uri.Filename;

                sStatusString = sStatusString.Replace("%NAME%", fileName);

                if (sStatusString.Length > 0)
                {
                    ActionLabel.Content = sStatusString;
                }

                //progress bar
                if (!Double.IsNaN(fProgress))
                {
                    // A NaN progress updates only the label and leaves the bar where it is.
                    DeleteFilesProgress.Value = fProgress * fFactor + fStartValue;
                }
                

            }));

            bool bResult = !DeleteFilesBackgroundWorker_GetCancel();
            return bResult;
        }

        /// <summary>
        /// Shows a message for the worker on the UI thread and returns the button code from
        /// ShowMfcMessage; the worker waits until the user answers.
        /// </summary>
        private int BackgroundWorker_ShowMessage(System.Object sender, int nButtonType, String sText1, String sText2)
        {
            int nResult = 0;
            this.Dispatcher.Invoke(new Action(delegate()
            {
                nResult = MainWindow.Instance.ShowMfcMessage(nButtonType, sText1, sText2);
            }));
            return nResult;
        }

        /// <summary>
        /// Called after the wipe stage completes and when the user declines the wipe; Invoke keeps
        /// the close on the UI thread.
        /// </summary>
        private void BackgroundWorker_CloseWizard()
        {
            log.Info("DeleteFilesStatusPage - wizardclose called");
            this.Dispatcher.Invoke(new Action(delegate()
            {
                MainWindow.Instance.HandleCloseWizard();
            }));
        }

        /// <summary>
        /// Runs when the wipe worker ends by any path. It raises End, handles problem files and
        /// shows the result first, then marks the delete stage finished, clears the worker so
        /// CanLeavePage can pass, and closes the wizard.
        /// </summary>
        void DeleteFilesBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e == null)
            {
                log.Info("DeleteFilesBackgroundWorker results: null");
            }
            else
            {
                log.Info("DeleteFilesBackgroundWorker results: cancelled: " + e.Cancelled + " aborted: "
                + m_data.IsAborted + "errorresult: " + m_data.LastError);
            }
            
            // The event is raised only when there is a subscriber and a parent reference; if the
            // wizard has been collected, Target is null and null is passed on.
            if (ProgressChange != null && ParentWizard != null)
                ProgressChange(ParentWizard.Target as IWizard, this, Constants.ProgressState.End);


            // Success needs non-null args, no cancellation, no exception, no user abort and no
            // error code from the worker. Problem files are handled either way before the result
            // is shown.
            bool bSuccess = ((e != null) && (e.Cancelled == false) && (e.Error == null) && (m_data.IsAborted == false) && (m_data.LastError >= 0));
            // Problem files are handled whether or not the run succeeded, before the result is
            // shown.
            m_data.HandleDeleteProblemFiles();

            ShowProgress(false, !bSuccess);

            // With null args the method ends here, before the finished flag, the worker reset and
            // the wizard close below.
            if (e == null)
                return;

            if (bSuccess)
            {
                DeleteFilesProgress.Value = DeleteFilesProgress.Maximum;
                BackgroundWorker_ShowMessage(this, (int)MessageBoxImage.Information, m_data.FinishedSuccessMessage, m_data.FinishedSuccessCaption);

            }

            // A LastError of -555 also marks the run aborted; success was already decided above,
            // so this only changes what later readers of IsAborted see.
            if (m_data.LastError == -555)
            {
                m_data.IsAborted = true;
            }

            if (e.Cancelled)
            {
                m_data.IsAborted = true;
            }

            m_data.HasDeleteStageFinished = true;
            m_DeleteBackgroundWorker = null;
            BackgroundWorker_CloseWizard();
        }

        /// <summary>
        /// Converts the byte total into a display value and unit, shows it with the file count, and
        /// returns false once IsAborted is set so the collector can stop.
        /// </summary>
        public bool m_FileCollectorWorker_UpdateStatus(object sender, int nFileCount, long nFileSize)
        {
            bool bResult=true;
            this.Dispatcher.Invoke(new Action(delegate()
            {
                string sValue = "";
                string sUnit = "";
                PrivacyProtector.classes.utils.common.bytesToDisplayData(nFileSize, ref sValue, ref sUnit);

                ArchiveSizeLabelValue.Content = sValue;
                ArchiveSizeLabelUnit.Content = sUnit;
                FilecountLabel.Content = nFileCount.ToString();
                bResult = (m_data.IsAborted == false);
            }));
            return bResult;
        }

        /// <summary>
        /// Shows the collector's question on the UI thread and returns the user's choice; No is
        /// only the starting value and is always replaced.
        /// </summary>
        public System.Windows.Forms.DialogResult m_FileCollectorWorker_ShowMessageBox(object sender, string sCaption, string sText,
        System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            System.Windows.Forms.DialogResult usersresult = System.Windows.Forms.DialogResult.No;
            this.Dispatcher.Invoke(new Action(delegate()
            {
                usersresult = MainWindow.Instance.ShowMessage(sText, sCaption, buttons, icon);
            }));
            return usersresult;
        }

        /// <summary>
        /// Ends the counting stage. It clears the collector field, fades out the counting label and
        /// then chooses one of three outcomes: nothing to delete, a confirmed or declined wipe, or
        /// an abort.
        /// </summary>
        public void m_FileCollectorWorker_WorkerFinished(object sender)
        {
            log.Info("DeletefileStatuspage - FileCollectorWorker results: aborted: "
                + m_data.IsAborted + "errorresult: " + m_data.LastError);

            m_FileCollectorWorker = null;

            // The storyboard resource is cloned, so the Completed handler is attached to a new
            // copy and not to the shared resource.
            Storyboard storyboard = ((Storyboard)this.Resources["hideCountingFilesLabel"]).Clone();
            storyboard.Completed += new EventHandler((sender2, args) =>
            {
                countingFilesLabel.Visibility = System.Windows.Visibility.Collapsed;
            });
            BeginStoryboard(storyboard);
                
            log.Info("FileCollectorWorker fileokcount: " + m_data.GetOutputFileListOkCount());
            log.Info("FileCollectorWorker folderokcount: " + m_data.GetOutputFolderListOkCount());
            log.Info("FileCollectorWorker osfilecount: " + m_data.GetOutputFolderListOkCount());
            log.Info("FileCollectorWorker keyfilescount: " + m_data.GetOutputFolderListOsCount());
            log.Info("FileCollectorWorker encryptedcount: " + m_data.GetOutputFileListEncryptedCount());

            if (m_data.IsAborted == false)
            {
                // Files and folders are counted together: 3 files and 1 folder put 4 into %COUNT%.
                int filecount = m_data.GetOutputFileListOkCount() + m_data.GetOutputFolderListOkCount();

                if (filecount == 0)
                {
                    // With nothing to delete, the page shows an error and the failed state and
                    // raises End, but leaves the wizard open.
                    string CaptionMessage = Lang._("PrivacyProtector.deleteNoFiles.caption",
                        "No files selected.");

                    string text = Lang._("PrivacyProtector.deleteNoFiles.text",
                        "No files selected.");

                    MainWindow.Instance.ShowMessage(text, CaptionMessage, MessageBoxButton.OK, MessageBoxImage.Error);
                    ShowProgress(false, true);
                    if (ProgressChange != null && ParentWizard != null)
                        ProgressChange(ParentWizard.Target as IWizard, this, Constants.ProgressState.End);
                }
                else
                {
                    string Caption = Lang._("PrivacyProtector.reallyWipe.Caption",
                        "Really wipe?");

                    string text = Lang._("PrivacyProtector.reallyWipe.text",
                        "%COUNT% files and folders selected.\n\nDo you really want to delete these items?\n\nCAUTION: If you proceed then these files and folders will be lost forever!");
                    text = text.Replace("%COUNT%", filecount.ToString());


                    // The wipe worker and its handlers are set up before the question is asked,
                    // but it only starts if the user answers Yes. On No, the field is cleared.
                    m_DeleteBackgroundWorker = new DeleteFilesBackgroundWorker(m_data);
                    m_DeleteBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(DeleteFilesBackgroundWorker_RunWorkerCompleted);
                    m_DeleteBackgroundWorker.DeleteProgressCallback += new DeleteFilesBackgroundWorker.DeleteProgressCallbackEventHandler(DeleteFilesBackgroundWorker_DeleteProgressCallback);
                    m_DeleteBackgroundWorker.SwitchProgressSectionCallback += new DeleteFilesBackgroundWorker.SwitchProgressSectionEventHandler(DeleteFilesBackgroundWorker_SwitchProgressSectionCallback);

                    // Only a Yes starts the wipe; the handlers above are already attached, so no
                    // completion or progress call is missed.
                    if (MainWindow.Instance.ShowMessage(text, Caption, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        m_DeleteBackgroundWorker.RunWorkerAsync();
                    }
                    else
                    {
                        // Clearing the field lets CanLeavePage pass, and the wizard closes without
                        // deleting anything.
                        m_DeleteBackgroundWorker = null;
                        ShowProgress(false, true);
                        if (ProgressChange != null && ParentWizard != null)
                            ProgressChange(ParentWizard.Target as IWizard, this, Constants.ProgressState.End);
                        BackgroundWorker_CloseWizard();
                    }
                }
            }
            else//abortet by user or error ocurred
            {
                // After an abort or a collector error, the page shows the failed state and raises
                // End, and neither starts a wipe nor closes the wizard.
                ShowProgress(false, true);
                if (ProgressChange != null && ParentWizard != null)
                    ProgressChange(ParentWizard.Target as IWizard, this, Constants.ProgressState.End);
            }
        }

        #region IWizardPage Member

        public void OnEntered(bool nextPage)
        {
        }

        /// <summary>
        /// Blocked while either worker runs; otherwise going back always succeeds, and going
        /// forward only after the delete stage has finished.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            if (m_FileCollectorWorker != null)
                return false;
            if (m_DeleteBackgroundWorker != null)
                return false;

            if (nextPage == false)
            {
                m_data.StoreDefaultValues();
                return true;
            }

            bool bResult = m_data.HasDeleteStageFinished;
            if (bResult)
            {
                m_data.StoreDefaultValues();
            }

            return bResult;
        }

        /// <summary>
        /// Each entry creates a new collector, attaches all its handlers and raises Start before
        /// RunWorkerAsync, so the first callbacks already find their handlers.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            countingFilesLabel.Visibility = System.Windows.Visibility.Visible;
            BeginStoryboard((Storyboard)this.Resources["showCountingFilesLabel"]);

            stepControl.setStep(m_data.CryptStatusPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.CryptStatusPageDescription;

            ShowProgress(true, false);

            m_FileCollectorWorker = new FileCollectorBackgroundWorker(m_data);
            m_FileCollectorWorker.UpdateStatusHandler += new FileCollectorBackgroundWorker.UpdateStatusEventHandler(m_FileCollectorWorker_UpdateStatus);
            m_FileCollectorWorker.ShowMessageBoxHandler += new FileCollectorBackgroundWorker.ShowMessageBoxEventHandler(m_FileCollectorWorker_ShowMessageBox);
            m_FileCollectorWorker.WorkerFinishedHandler += new FileCollectorBackgroundWorker.WorkerFinishedEventHandler(m_FileCollectorWorker_WorkerFinished);

            if (ProgressChange != null && ParentWizard != null)
                ProgressChange(ParentWizard.Target as IWizard, this, Constants.ProgressState.Start);

            m_FileCollectorWorker.RunWorkerAsync();
        }

        public void OnLeave(bool nextPage)
        {
        }

        public IWizardPage Prev
        {
            get;
            set;
        }

        public IWizardPage Next
        {
            get;
            set;
        }

        #endregion


        /// <summary>
        /// Passes the visible and failed flags straight on to the progress control.
        /// </summary>
        public void ShowProgress(bool bProgressVisible, bool bFail)
        {
            ProgressControl.ShowProgress(bProgressVisible, bFail);
        }

        #region IWizardPage Member


        public string HelpTopic
        {
            get { return Globals.HelpIDDeleteFileStatusPage; }
        }

        #endregion

        #region IAbortableWizardPage Member

        public event Constants.OnProgressHandler ProgressChange;

        /// <summary>
        /// Sets the flag only if the user confirms; a running worker sees it at its next
        /// UpdateStatus or progress callback.
        /// </summary>
        public void AbortProcess()
        {
            if (!MainWindow.Instance.AskForCancel())
                return;
            log.Info("DeletefileStatuspage - abort called");
            m_data.IsAborted = true;
        }

        #endregion

        #region IWizardPage Member


        /// <summary>
        /// Held as a weak reference, so Target can be null once the wizard is gone.
        /// </summary>
        public System.WeakReference ParentWizard
        {
            get;
            set;
        }

        #endregion
    }

}
