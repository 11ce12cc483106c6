/*
 * Matches running processes by executable name, with the case of both names ignored.
 */
using System.Diagnostics;

namespace PrivacyProtector.wizard.ProcessWatch
{
    class ExeProcessChecker : IActiveProcessChecker
    {
        private string m_sExename;

        public ExeProcessChecker(string sExeName)
        {
            m_sExename = sExeName.ToLower();
        }

        public bool CheckProcess(Process process)
        {
            return process.ProcessName.ToLower().Equals(m_sExename);
        }
    }
}
