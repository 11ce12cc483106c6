/*
 * Runs the delete wizard's deletion on a background thread. It deletes each file of the data's
 * ok-list, then each ok-folder from last to first, through PPApp using the wipe and
 * defer-to-reboot choices stored in DeleteFileData. SwitchProgressSectionCallback announces each
 * item's start and width on a 0 to 100 scale. The worker passes itself as IDeleteProgressHandler
 * to the delete calls, and UpdateDeletionProgress relays their progress to DeleteProgressCallback.
 * Failures are recorded on the data, statistics are updated while LastError stays non-negative,
 * and files deferred to reboot are handed over at the end.
 */
using System;
using System.ComponentModel;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using Ash_Lang2.Interop;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Uri = Peru.Uri;



namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class DeleteFilesBackgroundWorker : Common.AshBackgroundWorker, IDeleteProgressHandler
    {
        /// <summary>
        /// A subscriber returns false to ask the deletion to stop; UpdateDeletionProgress turns
        /// that into -1.
        /// </summary>
        public delegate bool DeleteProgressCallbackEventHandler(object sender, DeleteStatustype state, string sFileName, double fProgress);
        public event DeleteProgressCallbackEventHandler DeleteProgressCallback;

        /// <summary>
        /// fStartValue is where an item's section begins on the overall 0 to 100 bar, and fFactor
        /// is its width.
        /// </summary>
        public delegate void SwitchProgressSectionEventHandler(object sender, double fStartValue, double fFactor);
        public event SwitchProgressSectionEventHandler SwitchProgressSectionCallback;


        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Shared wizard data: lists and options are read from it, and LastError, IsAborted and
        /// problem entries are written back to it.
        /// </summary>
        private DeleteFileData m_data;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">the wizard data of the delete page</param>
        public DeleteFilesBackgroundWorker(DeleteFileData data)
        {            
            m_data = data;

            // Needed so CancelAsync is accepted and CancellationPending can become true.
            base.WorkerSupportsCancellation = true;
				            
            this.DoWork += new DoWorkEventHandler(DeleteFilesBackgroundWorker_DoWork);
        }

        /// <summary>
        /// Event Handler for properties changes -> Synchronize IsAborted
        /// </summary>
        private void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change that leaves IsAborted true requests cancellation; a change back to
            // false does nothing.
            if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
            {
                if (m_data.IsAborted)
                {
                    base.CancelAsync();
                }
            }
        }

        private void DeleteFilesBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
	    {


            log.Info("DeleteFilesBackgroundWorker_DoWork started");

            // The flag is cleared at start, so an abort set before the run began does not stop it;
            // a pending cancellation is still honoured just below.
            m_data.IsAborted = false;

            if (base.CancellationPending)
            {
                return;
            }


            // The literal 0 is passed as the status type, which C# accepts for any enum.
            HandleProgressCallback(0, Lang.@_("PrivacyProtector.wizard.DelteFiles.Initialize", "Starting file deletion..."), 0);

            // Files that could not be deleted and were not left for reboot, kept out of the
            // statistics.
            int nFailedCount = 0;
            long nFailedSize = 0;

            try
            {
                // Problems from an earlier run are cleared before new ones are recorded.
                m_data.CleanDeleteFileProblemList();

        
				// A negative LastError from before the run skips all deletion but still reaches
				// the reboot handling and the final message.
				if (m_data.LastError >= 0)
				{
				    bool bWipeFiles = m_data.WipeFilesChecked;
				    bool bDelayedDeletion = m_data.RebootChecked;

		


                    System.Collections.Generic.List<Uri> FileList = m_data.GetOutputFileListOk(); 
                    System.Collections.Generic.List<Uri> FolderList = m_data.GetOutputFolderListOk();

                
                    // Files get the whole bar when there are no folders, otherwise 80 of it; e.g.
                    // 4 files and 1 folder give each file a width of 20, so file 2 starts at 40.
                    // With no files the double division yields infinity and the loop simply does
                    // not run.
                    double fFileFactor = 100;
                    if (FolderList.Count == 0)
                    {
                        fFileFactor = 100.0 / (double)FileList.Count;
                    }
                    else
                    {
                        fFileFactor = 80.0 / (double)FileList.Count;
                    }

                    double fSectionStart = 0;

                    log.Info("DeleteWorker Deleting " + FolderList.Count.ToString()
                        + " folders and " + FileList.Count.ToString() + " files");

                    for (int i = 0; i < FileList.Count; i++)
                    {
                        // Returning here skips statistics, reboot handling and the final callback
                        // at 100.
                        if (base.CancellationPending)
                        {
                            return;
                        }
                        if (m_data.IsAborted)
                        {
                            return;
                        }

                        fSectionStart = i * fFileFactor;


                        SwitchProgressSection(fSectionStart, fFileFactor);

                        string sStatus = Lang._("PrivacyProtector.wizard.DelteFile.Name", "Deleting file '%NAME%'");
                        sStatus = sStatus.Replace("%NAME%", FileList[i].Filename);

                        // The worker itself is passed as the progress handler, so per-file
                        // progress reaches DeleteProgressCallback.
                        int iResult = PPApp.Instance.HandleDeleteFile(FileList[i], bWipeFiles, bDelayedDeletion, this);

                        log.Info("deleting file result: " + iResult.ToString());

                        // Negative results other than -2 are recorded with the deferral flag; only
                        // when deletion is not deferred is the file subtracted from the
                        // statistics.
                        if (iResult < 0 && iResult != -2)
                        {
                            m_data.AddDeleteProblemFileUri(FileList[i], bDelayedDeletion);
                            if (!bDelayedDeletion)
                            {
                                nFailedCount++;
                                nFailedSize += Peru.System.GetFileSize(FileList[i]);
                            }
                        }
                    }


                    // Folders share the remaining 20 from 80 on. The loop runs from the last folder
                    // to the first.
                    fFileFactor = 20.0 / (double)(FolderList.Count);
                                
                    for (int i = FolderList.Count - 1; i >= 0; i--)
                    {
                        if (base.CancellationPending)
                        {
                            return;
                        }
                        if (m_data.IsAborted)
                        {
                            return;
                        }

                        // For the last folder i equals Count-1, so the section starts at 80;
                        // each earlier folder follows the one handled before it.
                        fSectionStart = 80.0 + (FolderList.Count - 1 - i) * fFileFactor;


                        SwitchProgressSection(fSectionStart, fFileFactor);

                        string sStatus = Lang._("PrivacyProtector.wizard.DelteFolder.Name", "Deleting folder '%NAME%'");
                        sStatus = sStatus.Replace("%NAME%", FolderList[i].Filename);

                        int iResult = PPApp.Instance.HandleDeleteFolder1(FolderList[i], false, true, bDelayedDeletion, this);
                        // The same -2 rule as for files applies; folder failures are recorded but
                        // never change the statistics.
                        if (iResult < 0 && iResult != -2)
                        {
                            m_data.AddDeleteProblemFileUri(FolderList[i], bDelayedDeletion);
                        }
                      
                        log.Info("DeleteWorker Deleting finished");                    
                    }
				}
            }
            catch(Exception)
            {
                // Any exception ends both loops and sets -100, which selects the error message and
                // skips the statistics update.
                m_data.LastError = -100;
            }

            string sFinished = Lang._("PrivacyProtector.wizard.DelteFiles.FinishedSuccess", "Delete process finished successfully.");

            if (m_data.LastError < 0)
            {
                log.Error("DeleteWorker error: " + m_data.LastError.ToString());
                sFinished = Lang._("PrivacyProtector.wizard.DelteFiles.FinishedError", "Delete process finished with error.");
            }


            // Statistics are updated only when there was no error. They count the files of the
            // ok-list that were deleted or handed on for deletion at reboot.
            if (m_data.LastError >= 0)
            {
                // successfully deleted -> update statistics:
                MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_delete_files, m_data.GetOutputFileListOkCount() - nFailedCount, m_data.GetOutputFileListOkSize() - nFailedSize);
            }


            // Runs after success, error or exception alike; a negative result sets LastError to
            // -555 and IsAborted to true.
            int iResult1 = m_data.HandleDeleteDelayToRebootFiles();
            if(iResult1 < 0)
            {
                log.Error("DeleteWorker - could not prepare files to delete for next reboot");
                m_data.LastError = -555;
                m_data.IsAborted = true;
            }



            // The final callback reports 100 with the message chosen above.
            HandleProgressCallback(0, sFinished, 100);                 
                        
        }


        private void SwitchProgressSection(double fStartValue, double fFactor)
        {
            // With no subscriber, section changes are dropped.
            if(SwitchProgressSectionCallback != null)
            {
                SwitchProgressSectionCallback(this, fStartValue, fFactor);
            }

        }

	    private bool HandleProgressCallback(DeleteStatustype state, string sFileName, double fProgress)
	    {
		    // No subscriber counts as consent to continue.
		    if (DeleteProgressCallback == null)
		    {
			    return true;
		    }
		
		    bool bReturn = DeleteProgressCallback(this, state, sFileName, fProgress);
		    return bReturn;
	    }
		
	

		#region IDeleteProgressHandler Members

		/// <summary>
		/// Returns -1 when the subscriber answers false and 0 otherwise, including when nobody has
		/// subscribed.
		/// </summary>
		public int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, double fValue)
		{
			if (!HandleProgressCallback(state, sActualFileName, fValue))
			{
				return -1;
			}
			return 0;
		}

		#endregion
    }

}
