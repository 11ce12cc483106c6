// Stand-in for the maker's logging library: a plain log file per run.
using System;
using System.Diagnostics;
using System.IO;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string message);
        void Error(string message);
        void Exception(System.Exception exception);
    }
}

namespace Common.Logging.Classes
{
    using Common.Logging.Interfaces;

    public class LogfileManager
    {
        private static readonly LogfileManager s_instance = new LogfileManager();
        private readonly object m_lock = new object();

        public static LogfileManager Instance
        {
            get { return s_instance; }
        }

        /// <summary>The folder holding every run's log file (and the program's crash logs).</summary>
        public string LogFolder { get; private set; }

        /// <summary>This run's log file.</summary>
        public string CurrentLogFile { get; private set; }

        private LogfileManager()
        {
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "PrivacyProtector", "logs");
            CurrentLogFile = Path.Combine(LogFolder, "log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Environment.ProcessId + ".log");
        }

        /// <summary>A logger named after the class that calls this.</summary>
        public ILog GetCurrentClassLogger()
        {
            Type caller = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new FileLog(this, caller == null ? "" : caller.FullName);
        }

        internal void Write(string name, string level, string message)
        {
            lock (m_lock)
            {
                try
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(CurrentLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + name + ": " + message + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private class FileLog : ILog
        {
            private readonly LogfileManager m_manager;
            private readonly string m_name;

            public FileLog(LogfileManager manager, string name)
            {
                m_manager = manager;
                m_name = name;
            }

            public void Info(string message)
            {
                m_manager.Write(m_name, "INFO", message);
            }

            public void Error(string message)
            {
                m_manager.Write(m_name, "ERROR", message);
            }

            public void Exception(System.Exception exception)
            {
                m_manager.Write(m_name, "EXCEPTION", exception.ToString());
            }
        }
    }
}
