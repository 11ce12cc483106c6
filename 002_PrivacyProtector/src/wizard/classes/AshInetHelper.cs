/*
 * Static wrappers over the native registration and menu functions imported from Ash_Inet2. They
 * classify the current license, and they run menu items and in-app messages against the handle of
 * MainWindow's interop window. After actions that may change the license, they raise
 * OnAshInetLicenseChange so listeners can refresh.
 */
using static Ash_Inet.Ash_Inet2;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Windows.Controls;
using Ash_Inet;

namespace PrivacyProtector.wizard.classes
{
    public class AshInetHelper
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        public delegate void OnAshInetLicenseChangeEventHandler();
        public static event OnAshInetLicenseChangeEventHandler OnAshInetLicenseChange;

        /// <summary>
        /// True for exactly four shareware types: VNR, retail, OEM and OEM update. Every other type
        /// gives false.
        /// </summary>
        public static bool IsVNR()
        {
            AinetSharewarType swType = ainet_RegistrationManagerGetSharewareType();

            if (swType == AinetSharewarType.ASH_INET_SW_VNR ||
                swType == AinetSharewarType.ASH_INET_SW_RETAIL ||
                swType == AinetSharewarType.ASH_INET_SW_OEM ||
                swType == AinetSharewarType.ASH_INET_SW_OEM_UPDATE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only 0 counts as trial, so a value of 2 gives false here, while GetVersionFeatures maps
        /// the same 2 to TRIAL.
        /// </summary>
        public static bool IsTrial()
        {
            return ainet_RegistrationManagerIsFullVersion() == 0;
        }

        public enum VersionFeatures
        {
            Unknown = 0,
            TRIAL = 1,
            FULL = 2,
        }

        /// <summary>
        /// 1 maps to FULL and any other value to TRIAL. An exception is logged as a warning and
        /// yields Unknown.
        /// </summary>
        public static VersionFeatures GetVersionFeatures()
        {
            VersionFeatures vf = VersionFeatures.Unknown;
            try
            {
                int i = ainet_RegistrationManagerIsFullVersion();
                if (i == 1)
                {
                    vf = VersionFeatures.FULL;
                }
                else
                {
                    vf = VersionFeatures.TRIAL;
                }
            }
            catch (Exception ex)
            {
                log.Info("WARNING: Can not get Version features\n" + ex.Message + "\n" + ex.StackTrace);
                vf = VersionFeatures.Unknown;
            }
            return vf;
        }


        /// <summary>
        /// The buy item never reaches the native menu call. It goes to the buy-now path with a
        /// fixed position parameter.
        /// </summary>
        public static AinetResult ExecuteAshInetMenuID(AinetMenuID menuID)
        {

            if (menuID == AinetMenuID.ASH_INET_MENU_ID_BUY)
            {
                return ExecuteAshInetMenuIdBuyNow("x-pos=ai_menu");
            }

            // EnsureHandle gives the native call a window handle even if the interop window has no
            // handle yet.
            AinetResult iResult = ainet_ProcessMenuItem(
                MainWindow.Instance.AshInetInteropWindow.EnsureHandle(),
                (int)menuID);

            // After the versions item, listeners are told that the license may have changed.
            if (menuID.Equals(AinetMenuID.ASH_INET_MENU_ID_BUY) ||
                menuID.Equals(AinetMenuID.ASH_INET_MENU_ID_VERSIONS))
            {
                if (OnAshInetLicenseChange != null)
                {
                    OnAshInetLicenseChange();
                }
            }

            return iResult;
        }

        public static AinetResult ExecuteAshInetInAppMessageIndex(int index)
        {

            // The index is passed through unchanged, and the native result is returned as is.
            AinetResult iResult = ainet_ProcessInAppMessage(
                MainWindow.Instance.AshInetInteropWindow.EnsureHandle(),
                index);

            return iResult;
        }

        /// <summary>
        /// Opens the buy-now web target, then runs the versions menu item and raises the
        /// license-change event. The returned result is the one from the versions item.
        /// </summary>
        public static AinetResult ExecuteAshInetMenuIdBuyNow(string sPosParam)
        {
            AshInetManager.OpenWebTargetInBrowser2("buynow", sPosParam);

            AinetResult iResult = ainet_ProcessMenuItem(MainWindow.Instance.AshInetInteropWindow.EnsureHandle(),
                (int)AinetMenuID.ASH_INET_MENU_ID_VERSIONS);

            if (OnAshInetLicenseChange != null)
            {
                OnAshInetLicenseChange();
            }

            return iResult;
        }

        public static int GetTrialDaysLeft()
        {
            return ainet_RegistrationManagerGetTrialDaysLeft();
        }
    }

}
