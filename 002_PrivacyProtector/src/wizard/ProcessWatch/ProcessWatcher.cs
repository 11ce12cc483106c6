/*
 * Scans every running process against each checker and maps each matching process to the checker
 * that matched it. The returned dictionary is empty when nothing matches.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PrivacyProtector.wizard.ProcessWatch
{
    class ProcessWatcher
    {
        public Dictionary<Process, IActiveProcessChecker> CheckProcesses(List<IActiveProcessChecker> processChecker)
        {
            var processesWatched = new Dictionary<Process, IActiveProcessChecker>();
            Process[] processes = Process.GetProcesses();

            foreach (Process process in processes)
            {
                foreach (IActiveProcessChecker checker in processChecker)
                {
                    if (checker.CheckProcess(process))
                        processesWatched.Add(process, checker);
                }
            }

            return processesWatched;
        }
    }
}
