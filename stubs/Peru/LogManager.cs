// Stand-in for the maker's file and path library (Peru): the switch for its own log messages.
namespace Peru.Log
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }
}

namespace Peru
{
    /// <summary>The stand-in writes no log messages of its own; it only keeps the level it is given.</summary>
    public class LogManager
    {
        private static readonly LogManager s_instance = new LogManager();

        public static LogManager Instance
        {
            get { return s_instance; }
        }

        public Log.LogLevel MinLogLevel { get; set; } = Log.LogLevel.Warning;
    }
}
