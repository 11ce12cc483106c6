/*
 * Modal dialog that waits for watched processes to exit. HandleShowModal stores the checkers and
 * scans once; when none are running it returns true without showing anything. Otherwise it fills
 * the bound process list, starts a 2.5-second timer and shows the window modally. Each tick
 * rescans and refreshes the list, and once no watched process remains the dialog closes with a
 * true result. Cancel closes it with false. The result is true only when the dialog result is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Common;

namespace PrivacyProtector.wizard.ProcessWatch
{
    public partial class ProcessWatcherDialog : ChromelessWindow
    {
        private List<IActiveProcessChecker> m_aProcessChecker;

        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Bound through DataContext = this, so the window's process list updates whenever this
        /// collection changes.
        /// </summary>
        private ObservableCollection<Process> m_aActiveProcesses = new ObservableCollection<Process>();
        private DispatcherTimer m_timer = new DispatcherTimer();

        public ProcessWatcherDialog()
        {
            InitializeComponent();
            Init();
            // The timer is configured here but only started by HandleShowModal, after the checkers
            // have been set.
            m_timer.Interval = TimeSpan.FromSeconds(2.5);
            m_timer.Tick += new EventHandler(timerTick);
            DataContext = this;
            Owner = MainWindow.Instance;
            ResizeBorderSize = 17;
            Resizable = false;
        }

        private void timerTick(object sender, EventArgs e)
        {
            // A process matched by several checkers is listed once per match.
            var processesWatched = checkActiveProcesses();
            if (processesWatched.Count == 0)
            {
                // Setting DialogResult on a modal window ends ShowDialog with that value.
                DialogResult = true;
                ((DispatcherTimer)sender).Stop();
                Close();
            }

            m_aActiveProcesses.Clear();
            foreach (var proc in processesWatched)
            {
                m_aActiveProcesses.Add(proc);
            }
        }

        private List<Process> checkActiveProcesses()
        {
            var processesWatched = new List<Process>();
            Process[] processes = Process.GetProcesses();
            
            foreach (Process process in processes)
            {
                foreach (IActiveProcessChecker checker in m_aProcessChecker)
                {
                if(checker.CheckProcess(process))
                   processesWatched.Add(process);
                }
            }
            return processesWatched;
        }

        public bool HandleShowModal(List<IActiveProcessChecker> aProcessChecker)
        {
            // Must be set before the first scan and before the timer starts, since both read it.
            m_aProcessChecker = aProcessChecker;
            var processesWatched = checkActiveProcesses();

            if (processesWatched.Count == 0)
                return true;

            m_aActiveProcesses.Clear();
            foreach (var proc in processesWatched)
            {
                m_aActiveProcesses.Add(proc);
            }

            m_timer.Start();
            var result = ShowDialog();
            m_timer.Stop();
            // ShowDialog returns a nullable bool, so a null result also counts as false.
            return result == true;
        }

        private void ImageButtonHelp_Click(object sender, EventArgs e)
        {
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public ObservableCollection<Process> ActiveProcesses
        {
            get { return m_aActiveProcesses; }
        }
    }
}
