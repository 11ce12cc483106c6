/*
 * Sets up the ADAV disc library once and reports whether any drive is present, logging failures
 * instead of throwing them.
 */
using Common.Logging.Interfaces;
using System;
using System.Windows.Controls;
using PrivacyProtector.Interop.classes;
using Adav2.Interop.Interfaces;
using Common.Logging.Classes;
using Peru;
using Adav2.Interop;
using Adav2.Interop.Types;

namespace PrivacyProtector.wizard.classes
{
    public class AdavDriveHelper
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// An exception from initialisation or the drive count is logged, and the method reports
        /// false.
        /// </summary>
        public static bool IsRecorderInstalled()
        {
            try
            {
                InitAdav();
                int iDrives = ADAV.DriveCount;

                return (iDrives > 0);
            }
            catch (Exception e)
            {
                string message = e.Message;
                log.Exception(e);
            }
            return false;
        }

        /// <summary>
        /// Does work only when the library reports itself uninitialised. A failure while updating
        /// drives is logged together with the library's log text and is not rethrown.
        /// </summary>
        public static void InitAdav()
        {
            if (!ADAV.IsInitialized)
            {
                log.Info("Initializing ADAV");
                ADAV.Init(PPApp.ADAV_Ptr);
                log.Info("Initializing ADAV (Done)");

                log.Info("Updating drives");
                try
                {
                    ADAV.UpdateDrives();
                }
                catch (ADAVException e)
                {
                    log.Exception(e);
                    log.Error(ADAV.LogText);
                }
                log.Info("Updating drives (Done)");
            }
        }
    }

}
