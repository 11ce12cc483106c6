// Stand-in for the maker's registration, licence and online-message service (Ash_Inet).
// It answers as an unpaid copy: never a full version, always the trial type, with a trial of 30
// days counted from the first day it was asked (kept in its own file). Nothing here makes it paid:
// licence and buy requests are refused and open nothing. There are no in-app messages, and problem
// reports are collected and then dropped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Ash_Inet
{
    public static class Ash_Inet2
    {
        public enum AinetSharewarType
        {
            ASH_INET_SW_TRIAL,
            ASH_INET_SW_VNR,
            ASH_INET_SW_RETAIL,
            ASH_INET_SW_OEM,
            ASH_INET_SW_OEM_UPDATE
        }

        public enum AinetMenuID
        {
            ASH_INET_MENU_ID_BUY = 1,
            ASH_INET_MENU_ID_VERSIONS = 2,
            ASH_INET_MENU_ID_OTHER_FREE = 20
        }

        public enum AinetResult
        {
            ASH_INET_RESULT_OK = 0,
            ASH_INET_RESULT_REFUSED = -1
        }

        /// <summary>One online message; the stand-in has none.</summary>
        public class InAppMessageType
        {
        }

        private const int TrialDays = 30;
        private static readonly object s_lock = new object();
        private static readonly List<string> s_problemReportFiles = new List<string>();
        private static readonly Dictionary<int, IntPtr> s_menuTexts = new Dictionary<int, IntPtr>();

        /// <summary>The file holding the day of first use, yyyy-MM-dd.</summary>
        private static string TrialStartFile
        {
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                return Path.Combine(folder, "Ash_Inet", "trialstart.txt");
            }
        }

        public static AinetSharewarType ainet_RegistrationManagerGetSharewareType()
        {
            return AinetSharewarType.ASH_INET_SW_TRIAL;
        }

        /// <summary>0: not a full version (1 would be full).</summary>
        public static int ainet_RegistrationManagerIsFullVersion()
        {
            return 0;
        }

        /// <summary>
        /// 30 on the first day it is asked, counting down to 0. A start day that cannot be read or
        /// recorded, or that lies after today, counts as an ended trial.
        /// </summary>
        public static int ainet_RegistrationManagerGetTrialDaysLeft()
        {
            lock (s_lock)
            {
                try
                {
                    string file = TrialStartFile;
                    DateTime start;
                    if (File.Exists(file))
                    {
                        if (!DateTime.TryParseExact(File.ReadAllText(file).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
                            return 0;
                    }
                    else
                    {
                        start = DateTime.Today;
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllText(file, start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    }
                    return start > DateTime.Today ? 0 : Math.Max(TrialDays - (DateTime.Today - start).Days, 0);
                }
                catch (IOException)
                {
                    return 0;
                }
                catch (UnauthorizedAccessException)
                {
                    return 0;
                }
            }
        }

        /// <summary>Refused: the stand-in opens no licence, version or shop dialog.</summary>
        public static AinetResult ainet_ProcessMenuItem(IntPtr hWnd, int menuId)
        {
            return AinetResult.ASH_INET_RESULT_REFUSED;
        }

        /// <summary>Refused: there are no in-app messages.</summary>
        public static AinetResult ainet_ProcessInAppMessage(IntPtr hWnd, int index)
        {
            return AinetResult.ASH_INET_RESULT_REFUSED;
        }

        /// <summary>
        /// A UTF-16 text owned by the library (the caller must not free it); IntPtr.Zero for an
        /// unknown menu id.
        /// </summary>
        public static IntPtr ainet_GetMenuItemsTextByMenuID(int menuId)
        {
            string text;
            switch ((AinetMenuID)menuId)
            {
                case AinetMenuID.ASH_INET_MENU_ID_BUY:
                    text = "Buy now";
                    break;
                case AinetMenuID.ASH_INET_MENU_ID_VERSIONS:
                    text = "Versions";
                    break;
                case AinetMenuID.ASH_INET_MENU_ID_OTHER_FREE:
                    text = "Other free programs";
                    break;
                default:
                    return IntPtr.Zero;
            }
            lock (s_lock)
            {
                IntPtr pText;
                if (!s_menuTexts.TryGetValue(menuId, out pText))
                {
                    pText = Marshal.StringToHGlobalUni(text);
                    s_menuTexts[menuId] = pText;
                }
                return pText;
            }
        }

        public static void ainet_ProblemReportClearFiles()
        {
            lock (s_lock)
            {
                s_problemReportFiles.Clear();
            }
        }

        public static void ainet_ProblemReportAddFile(string path)
        {
            lock (s_lock)
            {
                s_problemReportFiles.Add(path);
            }
        }

        /// <summary>The stand-in has nowhere to send a report: the collected files are dropped.</summary>
        public static void ainet_ProblemReportSend(IntPtr hWnd)
        {
            ainet_ProblemReportClearFiles();
        }
    }

    public static class AshInetManager
    {
        public static int GetInAppMessageCount()
        {
            return 0;
        }

        /// <summary>There are no messages, so every index is out of range.</summary>
        public static Ash_Inet2.InAppMessageType GetInAppMessageType(int index)
        {
            throw new ArgumentOutOfRangeException("index", index, "There are no in-app messages.");
        }

        /// <summary>The stand-in checks nothing online (no updates, licences or messages).</summary>
        public static void StartAllChecks(IntPtr hWnd)
        {
        }

        /// <summary>Refused: the stand-in opens no web page.</summary>
        public static Ash_Inet2.AinetResult OpenWebTargetInBrowser2(string target, string posParam)
        {
            return Ash_Inet2.AinetResult.ASH_INET_RESULT_REFUSED;
        }
    }
}
