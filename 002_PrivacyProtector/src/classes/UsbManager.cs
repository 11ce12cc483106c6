using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace PrivacyProtector.classes
{
    /// <summary>
    /// Keeps the list of removable drives and which of them hold the key file
    /// (Globals.PasswordFilename). A timer polls the drives, so both events are raised on a
    /// thread-pool thread.
    /// </summary>
    public class UsbManager
    {
        public delegate void UsbStateChangedEventHandlerFirstDrive(string sDriveLetter);
        public delegate void UsbStateChangedEventHandler();

        /// <summary>
        /// Raised when the first drive holding a key file changes; an empty letter means none is
        /// left.
        /// </summary>
        public event UsbStateChangedEventHandlerFirstDrive UsbStateChangedEventFirstDrive;

        /// <summary>
        /// Raised when a drive comes or goes, or a key file appears on it or vanishes.
        /// </summary>
        public event UsbStateChangedEventHandler UsbStateChanged;

        private const int POLL_INTERVAL_MS = 2000;

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private readonly object m_Lock = new object();
        private SortedDictionary<string, UsbDriveItem> m_aDrives = new SortedDictionary<string, UsbDriveItem>(StringComparer.OrdinalIgnoreCase);
        private string m_sFirstPasswordDrive = "";
        private Timer m_Timer;

        public UsbManager()
        {
            ApplyDrives(ReadDrives());
            m_Timer = new Timer(Timer_Tick, null, POLL_INTERVAL_MS, Timeout.Infinite);
        }

        /// <summary>
        /// The key file's path in the root of the drive (any folder works as well), or "" when it
        /// is not there.
        /// </summary>
        public string GetPasswordPathFromDriveLetter(string sDriveLetter)
        {
            string sPath = Path.Combine(sDriveLetter.TrimEnd('\\', '/') + Path.DirectorySeparatorChar, Globals.PasswordFilename);
            return File.Exists(sPath) ? sPath : "";
        }

        public string GetFirstPasswordDriveLetter()
        {
            lock (m_Lock)
            {
                return m_sFirstPasswordDrive;
            }
        }

        /// <summary>
        /// Null when the drive is not (or no longer) in the list.
        /// </summary>
        public UsbDriveItem GetItem(string sDriveLetter)
        {
            lock (m_Lock)
            {
                UsbDriveItem item;
                return m_aDrives.TryGetValue(sDriveLetter, out item) ? item : null;
            }
        }

        /// <summary>
        /// The drives in letter order.
        /// </summary>
        public List<UsbDriveItem> GetDrives()
        {
            lock (m_Lock)
            {
                return m_aDrives.Values.ToList();
            }
        }

        /// <summary>
        /// Reads one drive again at once, e.g. after a key file was written to it, instead of
        /// waiting for the next poll.
        /// </summary>
        public void UpdateDrive(string sDriveLetter)
        {
            SortedDictionary<string, UsbDriveItem> aDrives;
            lock (m_Lock)
            {
                aDrives = new SortedDictionary<string, UsbDriveItem>(m_aDrives, StringComparer.OrdinalIgnoreCase);
            }

            aDrives.Remove(sDriveLetter);
            try
            {
                AddIfRemovable(new DriveInfo(sDriveLetter), aDrives);
            }
            catch (Exception e)
            {
                log.Error("UsbManager - cannot read drive " + sDriveLetter);
                log.Exception(e);
            }
            ApplyDrives(aDrives);
        }

        private void Timer_Tick(object state)
        {
            // A handler failing must not end the process, which it would from a timer thread.
            try
            {
                ApplyDrives(ReadDrives());
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
            m_Timer.Change(POLL_INTERVAL_MS, Timeout.Infinite);
        }

        /// <summary>
        /// Reads the drive into the list when it is a removable drive that is ready.
        /// </summary>
        private void AddIfRemovable(DriveInfo drive, SortedDictionary<string, UsbDriveItem> aDrives)
        {
            if (drive.DriveType != DriveType.Removable || !drive.IsReady)
                return;
            string sDriveLetter = drive.Name.TrimEnd('\\');
            UsbDriveItem.PasswordState state = GetPasswordPathFromDriveLetter(sDriveLetter).Length > 0
                ? UsbDriveItem.PasswordState.pw_Password : UsbDriveItem.PasswordState.pw_NoPassword;
            aDrives[sDriveLetter] = new UsbDriveItem(sDriveLetter, drive.VolumeLabel, drive.AvailableFreeSpace, state);
        }

        private SortedDictionary<string, UsbDriveItem> ReadDrives()
        {
            SortedDictionary<string, UsbDriveItem> aDrives = new SortedDictionary<string, UsbDriveItem>(StringComparer.OrdinalIgnoreCase);
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // A drive pulled out while it is read throws; it is left out until the next poll.
                try
                {
                    AddIfRemovable(drive, aDrives);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return aDrives;
        }

        /// <summary>
        /// Takes the new list and raises the events for what changed; free space alone is no
        /// change.
        /// </summary>
        private void ApplyDrives(SortedDictionary<string, UsbDriveItem> aDrives)
        {
            bool bChanged;
            bool bFirstChanged;
            string sFirst;
            lock (m_Lock)
            {
                bChanged = m_aDrives.Count != aDrives.Count;
                foreach (UsbDriveItem item in aDrives.Values)
                {
                    UsbDriveItem oldItem;
                    if (!m_aDrives.TryGetValue(item.DriveLetter, out oldItem) || oldItem.State != item.State)
                        bChanged = true;
                }
                m_aDrives = aDrives;

                UsbDriveItem first = aDrives.Values.FirstOrDefault(item => item.State != UsbDriveItem.PasswordState.pw_NoPassword);
                sFirst = first != null ? first.DriveLetter : "";
                bFirstChanged = sFirst != m_sFirstPasswordDrive;
                m_sFirstPasswordDrive = sFirst;
            }

            if (bChanged)
            {
                log.Info("UsbManager - drives changed, first security key: '" + sFirst + "'");
                if (UsbStateChanged != null)
                    UsbStateChanged();
            }
            if (bFirstChanged && UsbStateChangedEventFirstDrive != null)
                UsbStateChangedEventFirstDrive(sFirst);
        }
    }
}
