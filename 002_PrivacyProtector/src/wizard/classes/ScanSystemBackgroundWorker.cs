using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.Interop.classes;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace PrivacyProtector.wizard.classes
{
  [System.ComponentModel.DesignerCategory("Code")]
  public class ScanSystemBackgroundWorker : AshBackgroundWorker, IUpdateStateMessageHandler
  {
    private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    #region Nested type: StartParams

    public struct StartParams
    {
      public PPCleanerAppObject cleanerAppObject;
    }

    #endregion

    #region Nested type: UpdateObjectProgressStateEventHandler

    public delegate int UpdateObjectProgressStateEventHandler(object sender, CleanerState state, int nUniqueId, string sText, double fValue, int nCount);

    #endregion

    private CleanSystemData m_data;

    public ScanSystemBackgroundWorker(CleanSystemData data)
    {
      this.m_data = data;
      this.WorkerSupportsCancellation = true;
      this.DoWork += new DoWorkEventHandler(ScanSystemBackgroundWorker_DoWork);
    } // end public ScanSystemBackgroundWorker()

    #region Events

    public event UpdateObjectProgressStateEventHandler UpdateObjProgressState;

    /// <summary>
    /// Turns the IsAborted flag of the data into a cancellation request for this worker.
    /// </summary>
    private void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
      {
        if (m_data.IsAborted)
        {
          this.CancelAsync();
        }
      } // end if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
    } // end private void data_PropertyChanged(object sender, PropertyChangedEventArgs e)

    /// <summary>
    /// Function to handle update-object-state-messages from backgroundworker-process
    /// Show Progress, allow cancel
    /// </summary>
    public int UpdateObjectProgressState(CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
    {
      // With no subscriber, returning 0 tells the scanner to continue.
      if (this.UpdateObjProgressState != null)
      {
        return this.UpdateObjProgressState.Invoke(this, state, nUniqueId, sText, fValue, nCount);
      } // end if (UpdateObjProgressState != null)
      return 0; // continue
    } // end public int UpdateObjectProgressState(CleanerState state, int nUniqueId, string sText, double fValue, int nCount)

    #endregion

    /// <summary>
    /// Runs on a worker thread. LastError carries the result: the scan result when it is zero or
    /// more, an error code when it is negative. A negative LastError set before the run skips the
    /// scan entirely.
    /// </summary>
    private void ScanSystemBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      // Cleared first so that an abort left over from an earlier run does not cancel this one.
      m_data.IsAborted = false;
      if (this.CancellationPending)
      {
        return;
      } // end if (this.CancellationPending)
      try
      {
        log.Info("scanning system");
        // The caller must pass a StartParams as the argument, otherwise the cast throws and the
        // run ends with -100.
        StartParams start = (StartParams)e.Argument;
        PPCleanerAppObject cleaner = start.cleanerAppObject;
        if (m_data.LastError >= 0)
        {
          log.Info("scanning system - do scan");
          m_data.LastError = cleaner.DoScan(this);
          log.Info("scanning system - result: " + m_data.LastError.ToString());
          if (m_data.LastError >= 0)
          {
            // A non-negative scan result is added to the st_scan_system count, with no data size.
            MainWindow.Instance.GetStatisticsManager().UpdateStatistic(StatisticsManager.StatisticType.st_scan_system, m_data.LastError, 0);
          } // end if (m_data.LastError >= 0)
        } // end if (m_data.LastError >= 0)
      }
      catch (Exception)
      {
        // Any exception, including a bad argument, is reduced to the fixed code -100, which is
        // logged below.
        m_data.LastError = -100;
      }
      if (m_data.LastError < 0)
      {
        log.Error("scanning system last error: " + m_data.LastError.ToString());
      }
    } // end private void ScanSystemBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)

  } // end public class ScanSystemBackgroundWorker
} // end namespace PrivacyProtector.wizard.classes
