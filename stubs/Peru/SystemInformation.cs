// Stand-in for the maker's file and path library (Peru): screen information.
using System.Runtime.InteropServices;

namespace Peru
{
    public static class SystemInformation
    {
        private const int DefaultDpi = 96;

        [DllImport("user32.dll", ExactSpelling = true)]
        private static extern uint GetDpiForSystem();

        /// <summary>
        /// The primary screen (id 0) reports the system DPI on Windows; any other screen, and
        /// every screen elsewhere, reports the default 96.
        /// </summary>
        public static int GetMontiorDPI(int screenId)
        {
            if (screenId != 0 || !global::System.OperatingSystem.IsWindows())
                return DefaultDpi;
            try
            {
                return (int)GetDpiForSystem();
            }
            catch (global::System.EntryPointNotFoundException)
            {
                return DefaultDpi;
            }
        }
    }
}
