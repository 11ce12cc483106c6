using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Common.Logging.Classes;
using PrivacyProtector.classes;

namespace PrivacyProtector
{
    /// <summary>
    /// Starts the main window with what the command line asks for, and writes a crash
    /// log into the log folder when the program dies of an exception.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The switch the weekly scheduled task starts the program with.
        /// </summary>
        private const string WEEKLYSCAN_SWITCH = "/weeklyscan";
        private const string CRASHLOG_PATTERN = "crash_*.log";

        private string m_sOpenFile = "";

        public MainCommands StartupCommand { get; private set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            foreach (string sArg in e.Args)
            {
                if (string.Equals(sArg, WEEKLYSCAN_SWITCH, StringComparison.OrdinalIgnoreCase))
                    StartupCommand = MainCommands.main_weeklySecurityScan;
                else if (m_sOpenFile.Length == 0 && !sArg.StartsWith("/"))
                    m_sOpenFile = sArg;
            }
            new MainWindow().Show();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Directory.CreateDirectory(LogfileManager.Instance.LogFolder);
                string sFile = Path.Combine(LogfileManager.Instance.LogFolder, "crash_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".log");
                File.WriteAllText(sFile, Codeman.ApplicationName + " " + Codeman.VersionLong + Environment.NewLine + e.ExceptionObject);
            }
            catch (Exception)
            {
                // Nothing more can be done while the process is going down.
            }
        }

        /// <summary>
        /// The file given on the command line, or "" when there is none.
        /// </summary>
        public string GetOpenFileCommand()
        {
            return m_sOpenFile;
        }

        private static string[] GetFiles(string sPattern)
        {
            string sFolder = LogfileManager.Instance.LogFolder;
            return Directory.Exists(sFolder) ? Directory.GetFiles(sFolder, sPattern) : new string[0];
        }

        public bool HasCrashLogs()
        {
            return GetFiles(CRASHLOG_PATTERN).Length > 0;
        }

        public void CleanupLastCrashes()
        {
            foreach (string sFile in GetFiles(CRASHLOG_PATTERN))
            {
                File.Delete(sFile);
            }
        }

        /// <summary>
        /// Every run's log and every crash log.
        /// </summary>
        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            return GetFiles("*.log");
        }

        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            List<string> aFiles = new List<string>();
            if (File.Exists(LogfileManager.Instance.CurrentLogFile))
                aFiles.Add(LogfileManager.Instance.CurrentLogFile);
            aFiles.AddRange(GetFiles(CRASHLOG_PATTERN));
            return aFiles.ToArray();
        }
    }
}
