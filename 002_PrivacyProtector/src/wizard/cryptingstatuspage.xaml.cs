/*
 * A wizard page that runs a CryptingBackgroundWorker and shows its progress on two bars, one for
 * the current action and one for the whole job. Worker events arrive off the UI thread. Status
 * updates are queued to the dispatcher without waiting, while message, password and cancel queries
 * block on Dispatcher.Invoke so that their answer can go back to the worker. Nested actions form a
 * stack of StatusAction frames, and each frame maps its own 0 to 1 progress onto a slice of the
 * overall bar. The BackgroundWorker property must be set before OnEnter starts the worker. The
 * completion handler then cleans up, may show the final message and may advance the wizard.
 */
namespace PrivacyProtector.wizard
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    
    using Common;
    using Common.Logging.Interfaces;
    using Common.Logging.Classes;
    using Common.Wizard.Interfaces;

    using PrivacyProtector.wizard.classes;
    using PrivacyProtector.Interop.classes;
    using PrivacyProtector.classes;

    /// <summary>
    /// Interaction logic for CryptingStatusPage.xaml
    /// extends UserControl
    /// </summary>
    public partial class CryptingStatusPage : UserControl, IAbortableWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Reads the shared data flag that AbortProcess sets and that GetCancel reports to the
        /// worker.
        /// </summary>
        public bool IsAborted
        {
            get { return m_data.IsAborted; }
        }

        /// <summary>
        /// fBeginProgress is the overall value when the action began, fBaseProgress is the offset
        /// added to its scaled progress, and fProgressFactor is the share of the total bar the
        /// action covers.
        /// </summary>
        private struct StatusAction
        {
            public Double fBeginProgress;
            public Double fBaseProgress;
            public Double fProgressFactor;
        };

        /// <summary>
        /// Stack of enclosing frames; BeginAction pushes onto it and EndAction pops from it.
        /// </summary>
        private List<StatusAction> m_ActionList = new List<StatusAction>();
        /// <summary>
        /// The current frame. The root frame has factor 1.0, so it covers the whole bar.
        /// </summary>
        private StatusAction m_ActualAction;
        /// <summary>
        /// Overall progress as a fraction from 0 to 1; it is multiplied by 100 for the total bar.
        /// </summary>
        private Double m_fOverallProgress;
        private StatusPageData m_data;
        private CryptingBackgroundWorker m_BackgroundWorker;
        
        public CryptingStatusPage(StatusPageData data)
        {
            m_data = data;
            this.DataContext = data;
            InitializeComponent();

            AutoAdvanceToNextPage = false;
            m_ActualAction.fBeginProgress = 0.0;
            m_ActualAction.fBaseProgress = 0.0;
            m_ActualAction.fProgressFactor = 1.0;
            m_fOverallProgress = 0.0;
            ActionLabel.Content = "";
        }

        /// <summary>
        /// Must be assigned before OnEnter, because OnEnter calls RunWorkerAsync and CanLeavePage
        /// reads IsBusy on this field. The setter attaches all handlers to the assigned worker.
        /// </summary>
        public CryptingBackgroundWorker BackgroundWorker
        {
            get
            {
                return m_BackgroundWorker;
            }
            set
            {
                m_BackgroundWorker = value;
                m_BackgroundWorker.UpdateStatus += new CryptingBackgroundWorker.UpdateStatusEventHandler(CryptingBackgroundWorker_UpdateStatus);
                m_BackgroundWorker.ShowMessage += new CryptingBackgroundWorker.ShowMessageEventHandler(CryptingBackgroundWorker_ShowMessage);
                m_BackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(CryptingBackgroundWorker_RunWorkerCompleted);
                m_BackgroundWorker.GetCancel += new CryptingBackgroundWorker.GetCancelMessageEventHandler(CryptingBackgroundWorker_GetCancel);
                m_BackgroundWorker.WrongPasswordHandler += new CryptingBackgroundWorker.WrongPasswordEventHandler(CryptingBackgroundWorker_WrongPassword);
            }
        }

        /// <summary>
        /// Called on the worker thread. Invoke blocks until the dialog closes. The dialog's result
        /// and password type are passed back through the ref parameters, and the entered password
        /// is returned.
        /// </summary>
        private string CryptingBackgroundWorker_WrongPassword(object sender, ref int nResult, ref int nPasswordType, string sFileInArchive)
        {
            log.Info("CryptingStatusPage - called wrong password dialog");
            string sResult = "";
            int nMyResult = -1;
            PPEncoderObject.PassType nMyPasstype = 0;
            this.Dispatcher.Invoke(new Action(() =>
                {
                    WrongPasswordDialog dlg = new WrongPasswordDialog();
                    nMyResult = dlg.HandleShowModal(MainWindow.Instance, out sResult, out nMyPasstype);
                }));
            nResult = nMyResult;
            nPasswordType = (int)nMyPasstype;

            return sResult;
        }

        /// <summary>
        /// Blocks the worker until the user answers, then returns the button code from
        /// ShowMfcMessage.
        /// </summary>
        private int CryptingBackgroundWorker_ShowMessage(object sender, int nButtonType, string sText1, string sText2)
        {
            int nResult = 0;
            this.Dispatcher.Invoke(new Action(() =>
            {
                nResult = MainWindow.Instance.ShowMfcMessage(nButtonType,sText1, sText2);
            }));
            return nResult;
        }

        /// <summary>
        /// Called from the completion handler. Dispatcher.Invoke also works when the caller is
        /// already on the UI thread.
        /// </summary>
        private void CryptingBackgroundWorker_CloseWizard()
        {
            log.Info("CryptingStatusPage - called close wizard");
            this.Dispatcher.Invoke(new Action(() =>
            {
                MainWindow.Instance.HandleCloseWizard();
            }));
       }

        /// <summary>
        /// A negative overall value means "use the action progress". The total is overall times
        /// fProgressFactor plus fBaseProgress. For example, with factor 0.25, base 0.5 and progress
        /// 0.4, the result is 0.6 and the total bar shows 60.
        /// </summary>
        private void CryptingBackgroundWorker_DoProgress(Double actionProgress, Double overallProgress)
        {
            if (overallProgress < 0.0)
            {
                overallProgress = actionProgress;
            }
            m_fOverallProgress = overallProgress * m_ActualAction.fProgressFactor + m_ActualAction.fBaseProgress;

            int nProgress = (int)(actionProgress * 100);
            ProgressPart.Value = nProgress;
            nProgress = (int)(m_fOverallProgress * 100);
            ProgressTotal.Value = nProgress;
        }

        /// <summary>
        /// Moves the base forward by the skipped share of the current action. For example, 3
        /// skipped out of 10 with factor 0.5 adds 0.15. A divisor near zero leaves the base
        /// unchanged.
        /// </summary>
        private void CryptingBackgroundWorker_SkippedActions(Double progressSum, Double div)
        {
            if (Math.Abs(div) > 1e-09)
            {
                progressSum = progressSum / div;
                m_ActualAction.fBaseProgress = m_ActualAction.fBaseProgress + progressSum * m_ActualAction.fProgressFactor;
            }
        }

        private void CryptingBackgroundWorker_ChangeActionText(string sText)
        {
            ActionLabel.Content = sText;
        }

        /// <summary>
        /// Sets overall to the action's start plus its full slice, then restores the parent frame
        /// so the parent continues from there. Each EndAction must follow a matching BeginAction;
        /// with an empty stack the index is -1 and List throws.
        /// </summary>
        private void CryptingBackgroundWorker_EndAction()
        {
            m_fOverallProgress = m_ActualAction.fBeginProgress + 1.0 * m_ActualAction.fProgressFactor;
            int nLast = m_ActionList.Count - 1;
            m_ActualAction = (StatusAction)m_ActionList[nLast];
            m_ActionList.RemoveAt(nLast);
            m_ActualAction.fBaseProgress = m_fOverallProgress;
        }

        /// <summary>
        /// The new action's slice is fValue1 / fValue2 of the parent's factor. For example, 2 / 8
        /// under a parent factor of 1.0 gives 0.25, and a divisor near zero gives a slice of 0. An
        /// empty text keeps the previous label.
        /// </summary>
        private void CryptingBackgroundWorker_BeginAction(object sender, Double fValue1, Double fValue2, string sText)
        {
            if (sText.Length > 0)
            {
                CryptingBackgroundWorker_ChangeActionText(sText);
            }

            if (Math.Abs(fValue2) > 1e-09)
            {
                fValue1 = fValue1 / fValue2;
            }
            else
            {
                fValue1 = 0.0;
            }

            // StatusAction is a struct, so Add stores a copy of the parent frame before the fields
            // below are changed.
            m_ActionList.Add(m_ActualAction);
            m_ActualAction.fBeginProgress = m_fOverallProgress;
            m_ActualAction.fBaseProgress = m_fOverallProgress;
            m_ActualAction.fProgressFactor = m_ActualAction.fProgressFactor * fValue1;
            // Resets the action bar to 0 and sets the total bar to the new base.
            CryptingBackgroundWorker_DoProgress(0.0, -1.0);
        }

        private bool CryptingBackgroundWorker_GetCancel()
        {
            bool bResult = true;
            // Blocks the worker to read the abort flag on the UI thread; cancellation only takes
            // effect when the worker asks here.
            this.Dispatcher.Invoke(new Action(() =>
            {
                 bResult = m_data.IsAborted;
            }));
            return bResult;
        }

        private int CryptingBackgroundWorker_UpdateStatus(object sender, Statustype nType, double fValue1, double fValue2, string sText)
        {
            // BeginInvoke queues the update without making the worker wait. Status types not
            // listed in the switch are ignored, and the handler always returns 0.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (nType)
                {
                    case Statustype.st_DoProgress:
                        CryptingBackgroundWorker_DoProgress(fValue1, fValue2);
                        break;
                    case Statustype.st_BeginAction:
                        CryptingBackgroundWorker_BeginAction(sender, fValue1, fValue2, sText);
                        break;
                    case Statustype.st_EndAction:
                        CryptingBackgroundWorker_EndAction();
                        break;
                    case Statustype.st_ChangeActionText:
                    case Statustype.st_InitializeEncoder:
                    case Statustype.st_FinishedEncoder:
                    case Statustype.st_StartMail:
                    case Statustype.st_FinishedMail:
                    case Statustype.STATUS_ENDOFDIR:
                    case Statustype.STATUS_BEGINCRYPT:
                    case Statustype.STATUS_BEGINDECRYPT:
                    case Statustype.STATUS_BEGINDELETE:
                        CryptingBackgroundWorker_ChangeActionText(sText);
                        break;
                    case Statustype.st_SkippedActions:
                        CryptingBackgroundWorker_SkippedActions(fValue1, fValue2);
                        break;
                }
            }));
            return 0;
        }

        private void CryptingBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (null != e)
            {
                log.Info("CryptingStatusPage runworkercomplete results: cancelled: " + e.Cancelled.ToString() + " aborted: " + m_data.IsAborted.ToString() + "errorresult: " + m_data.LastError.ToString());
            }
            else
            {
                log.Info("CryptingStatusPage runworkercomplete results: null");
            }
            // Success needs non-null event args, no cancellation and a LastError of zero or more.
            bool success = null != e && (!e.Cancelled) && (!(m_data.LastError < 0));

            // Problem-file cleanup and hiding the progress display run before the null check, so
            // they happen on every path.
            m_data.HandleDeleteProblemFiles();

            ShowProgress(false, !success);

            if (null == e)
            {
                return; // cancelled
            }

            // Both bars are filled to their maximum even when the run failed.
            ProgressPart.Value = ProgressPart.Maximum;
            ProgressTotal.Value = ProgressTotal.Maximum;

            if (success == false)
            {
                m_data.IsAborted = true;
            }
            m_data.HasCryptionStageFinished = true;

            if (m_data.LastError == -555)
            {
                m_data.IsAborted = true; // no open and not for success
            }
            // The success message with its open-folder option, and then closing the wizard, happen
            // only when this is the last page and the run was neither cancelled nor aborted.
            if (m_data.CryptStatusPageNumber == m_data.TotalPageNumbers && !e.Cancelled && !m_data.IsAborted)
            {
                MainWindow.Instance.ShowMessageOpenFolder(m_data.FinishedSuccessMessage,
                                             m_data.FinishedSuccessCaption,
                                             m_data.DestinationFolderUri,
                                             System.Windows.Forms.MessageBoxButtons.OK,
                                             System.Windows.Forms.MessageBoxIcon.Asterisk);
                CryptingBackgroundWorker_CloseWizard();
            }

            // ParentWizard is a weak reference, so its Target may be null and the cast then passes
            // null to the handler.
            if (ProgressChange != null && ParentWizard != null) ProgressChange(ParentWizard.Target as Common.Wizard.Interfaces.IWizard, this, classes.Constants.ProgressState.End);

            // Auto-advance only happens after success and only when the parent wizard is still
            // reachable.
            if (success && AutoAdvanceToNextPage && ParentWizard != null)
            {
                IWizard wizard = ParentWizard.Target as IWizard;
                if (wizard != null)
                    wizard.NextPage();
            }
        }

        #region IWizardPage Members

        public void OnEntered(bool nextPage)
        {
        }


        /// <summary>
        /// Leaving is refused while the worker runs. After that, leaving is allowed only once the
        /// crypt stage has finished, and the inputs are then saved as defaults.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            if (m_BackgroundWorker.IsBusy)
            {
                return false;
            }
            bool bResult = m_data.HasCryptionStageFinished;
            if (bResult)
            {
                m_data.StoreDefaultValues();
            }
            return bResult;
        }

        public void OnEnter(bool nextPage)
        {
            stepControl.setStep(m_data.CryptStatusPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.CryptStatusPageDescription;

            ShowProgress(true, false);

            // Overall progress is reset each time the page is entered, just before the worker
            // starts.
            m_fOverallProgress = 0;

            if (ProgressChange != null && ParentWizard != null) ProgressChange(ParentWizard.Target as Common.Wizard.Interfaces.IWizard, this, classes.Constants.ProgressState.Start);

            // BackgroundWorker.RunWorkerAsync throws if the worker is already busy, so the page
            // must not be entered again while a run is active.
            m_BackgroundWorker.RunWorkerAsync();
        }

        public void OnLeave(bool nextPage)
        {
        }

        public Common.IWizardPage Next { get; set; }

        public Common.IWizardPage Prev { get; set; }

        public void ShowProgress(bool bProgressVisible, bool bFail)
        {
            this.ProgressControl.ShowProgress(bProgressVisible, bFail);
        }

        /// <summary>
        /// The help topic for this page
        /// </summary>
        public string HelpTopic => Globals.HelpIDCryptingStatusPage;

        #endregion

        #region IProgressPage Members

        public event classes.Constants.OnProgressHandler ProgressChange;

        #endregion

        /// <summary>
        /// Sets the flag only after the user confirms. The worker sees it the next time it calls
        /// GetCancel.
        /// </summary>
        public void AbortProcess()
        {
            if (!MainWindow.Instance.AskForCancel())
            {
                return;
            }
            log.Info("CryptingStatusPage - abort called");
            m_data.IsAborted=true;
        }

        /// <summary>
        /// Weak reference to the owning wizard; its Target may be null.
        /// </summary>
        public System.WeakReference ParentWizard { get; set; }

        /// <summary>
        /// Set to false in the constructor, so the page does not advance on its own unless a caller
        /// turns this on.
        /// </summary>
        public bool AutoAdvanceToNextPage { get; set; }
    }
}
