/*
 * Runs a disc burn on a background worker and mirrors its progress in this wizard page. The owner
 * assigns BackgroundWorker before the page is entered: the setter hooks the progress and
 * completion events, and OnEnter starts the worker. Progress callbacks arrive on the worker thread
 * and are posted to the dispatcher to update the label and bar. Each callback then asks the UI
 * thread for the abort flag on the shared data object, which AbortProcess sets. When the worker
 * completes, the page decides success, shows the result, marks the burn stage finished and closes
 * the wizard.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PrivacyProtector.wizard.classes;
using Common.Wizard.Interfaces;
using Adav2.Interop.Types;

namespace PrivacyProtector.wizard
{
    /// <summary>
    /// Interaction logic for BurnStatusPage.xaml
    /// </summary>
    public partial class BurnStatusPage : System.Windows.Controls.UserControl, IAbortableWizardPage
    {
        private static readonly Common.Logging.Interfaces.ILog Log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Binding source and wizard state; on completion the page reads IsAborted, LastError and
        /// the finish message and caption from it.
        /// </summary>
        private EncryptionBurnDiscData m_data;
        private BurnDataDiscWorker m_BurnBackgroundWorker;

        public event Constants.OnProgressHandler ProgressChange;

        public BurnStatusPage(EncryptionBurnDiscData data)
        {
            this.m_data = data;
            // DataContext is assigned before InitializeComponent, so bindings in the markup have
            // their source as soon as the controls exist.
            this.DataContext = data;

            InitializeComponent();
            // The label stays blank until the first progress callback supplies a text.
            ActionLabel.Content = "";
        }

        public BurnDataDiscWorker BackgroundWorker
        {
            get
            {
                return m_BurnBackgroundWorker;
            }
            // This must be set before OnEnter or CanLeavePage run, since both use the worker
            // without a null check. Each assignment adds the page's handlers to the newly assigned
            // worker.
            set
            {
                m_BurnBackgroundWorker = value;
                m_BurnBackgroundWorker.RunWorkerCompleted +=
                    new RunWorkerCompletedEventHandler(BurnBackgroundWorker_RunWorkerCompleted);
                m_BurnBackgroundWorker.BurnProgressCallback +=
                    new BurnDataDiscWorker.BurnProgressCallbackEventHandler(BurnBackgroundWorker_BurnProgressCallback);
            }
        }

        /// <summary>
        /// Called on the worker thread. Dispatcher.Invoke blocks until the UI thread has read
        /// IsAborted, so the initial true is always overwritten before it is returned.
        /// </summary>
        private bool BurnBackgroundWorker_GetCancel()
        {
            bool bResult = true;

            this.Dispatcher.Invoke(new Action(
                delegate
                {
                    bResult = m_data.IsAborted;
                }
            ), new object[0]);


            return bResult;
        }

        /// <summary>
        /// Progress arrives as a fraction and is scaled to the bar's percent range, so 0.42 gives
        /// 42. NaN updates only the text and leaves the bar where it was.
        /// </summary>
        private void HandleDoProgress(double fProgress, string sText)
        {
            ActionLabel.Content = sText;
            if (!Double.IsNaN(fProgress))
            {
                BurnProgress.Value = fProgress * 100;
            }
        }

        /// <summary>
        /// BeginInvoke queues the UI update without waiting. The blocking abort check then decides
        /// the return value: true lets the burn go on, and false once the user has aborted.
        /// </summary>
        private bool BurnBackgroundWorker_BurnProgressCallback(
            object sender,
            Adav2.Interop.Types.Actions action,
            double progress)
        {
            this.Dispatcher.BeginInvoke(new Action(
                delegate
                {
                    switch (action)
                    {
                        case Actions.AdavActionFormatUpdate:
                            {
                                HandleDoProgress(progress, global::Ash_Lang2.Interop.Lang._("PrivacyProtector.BurnDisc.Buffering", "Buffering..."));
                                break;
                            }
                        case Actions.AdavActionWriteData:
                            {
                                HandleDoProgress(progress, global::Ash_Lang2.Interop.Lang._("PrivacyProtector.BurnDisc.WritingData", "Write data..."));
                                break;
                            }
                        case Actions.AdavActionVerify:
                            {
                                HandleDoProgress(progress, global::Ash_Lang2.Interop.Lang._("PrivacyProtector.BurnDisc.Verify", "Verify data..."));
                                break;
                            }
                        case Actions.Message:
                        // Actions.Message and every action not listed above show the generic wait
                        // text.
                        default:
                            {
                                HandleDoProgress(progress, global::Ash_Lang2.Interop.Lang._("PrivacyProtector.BurnDisc.PleaseWait", "Please wait..."));
                                break;
                            }

                    }

                }
            ), new object[0]);


            return !BurnBackgroundWorker_GetCancel();
        }

        /// <summary>
        /// Blocks the calling thread until the dialog is closed and returns the button result from
        /// MainWindow.
        /// </summary>
        private int BackgroundWorker_ShowMessage(object sender, int nButtonType, string sText1, string sText2)
        {
            int nResult = 0;

            this.Dispatcher.Invoke(new Action(
                delegate
                {
                    nResult = MainWindow.Instance.ShowMfcMessage(nButtonType, sText1, sText2);
                }
            ), new object[0]);

            return nResult;
        }

        private void BurnBackgroundWorker_CloseWizard()
        {

            Log.Info("burnstatuspage - closing wizard");

            // Invoke lets the worker thread close the wizard while still running the close on the
            // UI thread.
            this.Dispatcher.Invoke(new Action(
                    delegate
                    {
                        MainWindow.Instance.HandleCloseWizard();
                    }
                ), new object[0]);
        }

        /// <summary>
        /// Runs when the worker finishes, whether it succeeded, was cancelled or failed.
        /// </summary>
        private void BurnBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e != null)
            {
                Log.Info("burnbackgroundworker results: cancelled: " + e.Cancelled + " aborted: " + m_data.IsAborted + "errorresult: " + m_data.LastError);
            }
            else
            {
                Log.Info("burnbackgroundworker results: null");
            }
            // The burn counts as successful only with a completed worker, no cancel, no user abort
            // and no error code; the worker sets -100 when writing fails and -555 when reboot
            // deletion could not be prepared.
            bool bBurnSuccess = e != null && !e.Cancelled && !m_data.IsAborted && !(m_data.LastError < 0);

            // Problem files are handled before any result is shown, on every outcome.
            m_data.HandleDeleteProblemFiles();

            ShowProgress(false, !bBurnSuccess);
            // With null arguments the page stops here, so HasBurnStageFinished stays false and
            // CanLeavePage keeps refusing.
            if (e == null)
            {
                return;
            }
            if (bBurnSuccess)
            {
                BurnProgress.Value = BurnProgress.Maximum;
                HandleDoProgress(BurnProgress.Maximum, global::Ash_Lang2.Interop.Lang._("PrivacyProtector.BurnDisc.Finished", "Disc burned successfully."));

                BackgroundWorker_ShowMessage(this, 64, m_data.FinishedSuccessMessage, m_data.FinishedSuccessCaption);
            }

            // A -555 code has already made the burn count as failed; the run is also flagged as
            // aborted.
            if (m_data.LastError == -555)
            {
                m_data.IsAborted = true;
            }
            if (e.Cancelled)
            {
                m_data.IsAborted = true;
            }

            // This flag, together with a worker that is no longer busy, is what lets CanLeavePage
            // return true.
            m_data.HasBurnStageFinished = true;
            BurnBackgroundWorker_CloseWizard();

            // The End notification goes out only when there is a subscriber and a parent wizard.
            if (ProgressChange != null && ParentWizard != null)
            {
                ProgressChange(this.ParentWizard.Target as IWizard, this, PrivacyProtector.wizard.classes.Constants.ProgressState.End);
            }
        }

        #region IWizardPage Members

        public void OnEntered(bool nextPage)
        {

        }

        /// <summary>
        /// Leaving is allowed only after the completion handler has run and the worker is idle.
        /// Only then are the current choices saved as defaults.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            bool bResult = m_data.HasBurnStageFinished && !m_BurnBackgroundWorker.IsBusy;
            if (bResult)
            {
                m_data.StoreDefaultValues();
            }
            return bResult;
        }

        /// <summary>
        /// Sets the step header, shows the progress control and sends the Start notification before
        /// the worker starts. RunWorkerAsync throws if the worker is still busy.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            stepControl.setStep(m_data.BurnStatusPageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.BurnStatusPageDescription;


            ShowProgress(true, false);

            if (ProgressChange != null && ParentWizard != null)
            {
                ProgressChange(this.ParentWizard.Target as IWizard, this, PrivacyProtector.wizard.classes.Constants.ProgressState.Start);
            }

            m_BurnBackgroundWorker.RunWorkerAsync();
        }

        public void OnLeave(bool nextPage)
        {

        }

        public Common.IWizardPage Prev { get; set; }

        public Common.IWizardPage Next { get; set; }

        public void ShowProgress(bool bProgressVisible, bool bFail)
        {
            ProgressControl.ShowProgress(bProgressVisible, bFail);
        }

        public string HelpTopic
        {
            get
            {
                return PrivacyProtector.classes.Globals.HelpIDBurnStatusPage;
            }
        }
        #endregion

        #region IAbortableWizardPage Members

        /// <summary>
        /// If the user declines the confirmation, nothing changes. Otherwise the flag makes the
        /// next progress callback return false.
        /// </summary>
        public void AbortProcess()
        {
            if (MainWindow.Instance.AskForCancel() == false)
            {
                return;
            }
            Log.Info("burnbackgroundworker - abort called"); ;
            m_data.IsAborted = true;
        }

        public bool IsAborted
        {
            get { return m_data.IsAborted; }
        }

        #endregion


        /// <summary>
        /// The target may already be gone, so the handlers can receive a null wizard.
        /// </summary>
        public System.WeakReference ParentWizard { get; set; }
    }
}
