// Stand-in for the maker's disc-burning library (Adav2): the library, its one simulated recorder
// and the disc in it. The recorder holds a blank DVD+RW whose contents are the files in the
// folder <temp>/adav2-disc (the drive's Path).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Adav2.Interop.Interfaces;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    public class ADAVException : Exception
    {
        public ADAVException(Results errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public Results ErrorCode { get; private set; }
    }

    public static class ADAV
    {
        /// <summary>Called on the thread that caused the change.</summary>
        public delegate void DriveChangedCallback(IntPtr adavDrive, DriveChangeStatus status);

        public enum DriveChangeStatus
        {
            DriveAdded,
            DriveRemoved,
            MediumChanged
        }

        private static readonly List<Drive> s_drives = new List<Drive>();
        private static readonly StringBuilder s_log = new StringBuilder();
        private static DriveChangedCallback s_driveChangedCallback;

        public static bool IsInitialized { get; private set; }

        /// <summary>What the library did so far, a line per step.</summary>
        public static string LogText
        {
            get
            {
                lock (s_log)
                {
                    return s_log.ToString();
                }
            }
        }

        /// <summary>0 until UpdateDrives has found the recorder.</summary>
        public static int DriveCount
        {
            get { return s_drives.Count; }
        }

        /// <summary>The stand-in needs nothing from the given native context.</summary>
        public static void Init(IntPtr context)
        {
            IsInitialized = true;
            Log("Init");
        }

        public static void UpdateDrives()
        {
            if (!IsInitialized)
                throw new ADAVException(Results.NotInitialized, "ADAV is not initialized.");
            if (s_drives.Count == 0)
            {
                s_drives.Add(new Drive(new IntPtr(1), Path.Combine(Path.GetTempPath(), "adav2-disc")));
                NotifyDriveChanged(s_drives[0], DriveChangeStatus.DriveAdded);
            }
            foreach (Drive drive in s_drives)
                drive.Reload();
            Log("UpdateDrives: " + s_drives.Count + " drive(s)");
        }

        public static Drive GetDrive(int index)
        {
            return s_drives[index];
        }

        /// <summary>Null for an unknown handle.</summary>
        public static Drive GetDrive(IntPtr handle)
        {
            return s_drives.FirstOrDefault(d => d.Handle == handle);
        }

        /// <summary>Null unregisters; false while the library is not initialized.</summary>
        public static bool SetDriveChangedCallback(DriveChangedCallback callback)
        {
            if (!IsInitialized)
                return false;
            s_driveChangedCallback = callback;
            return true;
        }

        internal static void NotifyDriveChanged(Drive drive, DriveChangeStatus status)
        {
            DriveChangedCallback callback = s_driveChangedCallback;
            if (callback != null)
                callback(drive.Handle, status);
        }

        /// <summary>Throws ADAVException(Canceled) when the callback returns false.</summary>
        internal static void Report(ProgressCallbackHandler callback, Actions action, double progress)
        {
            if (callback != null && !callback(action, progress))
            {
                Log(action + ": canceled");
                throw new ADAVException(Results.Canceled, "Canceled.");
            }
        }

        internal static void Log(string text)
        {
            lock (s_log)
            {
                s_log.AppendLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
            }
        }
    }

    /// <summary>A recorder (the simulated one: never loading, its one disc always in).</summary>
    public class Drive
    {
        internal Drive(IntPtr handle, string folder)
        {
            Handle = handle;
            Path = folder;
            Disc = new Disc(this);
        }

        public IntPtr Handle { get; private set; }

        /// <summary>The folder that holds the simulated disc's contents.</summary>
        public string Path { get; private set; }

        public string Name
        {
            get { return "Adav2 simulated DVD recorder"; }
        }

        public bool IsLoading
        {
            get { return false; }
        }

        public bool HasDisc
        {
            get { return Disc != null; }
        }

        public Disc Disc { get; private set; }

        /// <summary>As DriveSpeedUnits.Factor.</summary>
        public double[] WriteSpeeds
        {
            get { return new double[] { 2.4, 4, 8 }; }
        }

        /// <summary>Reads the disc again; a change of its contents is reported as MediumChanged.</summary>
        public void Reload()
        {
            if (ReadDisc())
                ADAV.NotifyDriveChanged(this, ADAV.DriveChangeStatus.MediumChanged);
        }

        /// <summary>The tray opens and closes again with the same disc, which is read anew.</summary>
        public void OpenTray()
        {
            ADAV.Log("OpenTray " + Path);
            ReadDisc();
            ADAV.NotifyDriveChanged(this, ADAV.DriveChangeStatus.MediumChanged);
        }

        /// <summary>True when the disc became empty or stopped being empty since the last read.</summary>
        private bool ReadDisc()
        {
            bool bEmpty = !Directory.Exists(Path) || !Directory.EnumerateFileSystemEntries(Path).Any();
            bool bChanged = bEmpty != Disc.IsEmpty;
            Disc.IsEmpty = bEmpty;
            return bChanged;
        }
    }

    /// <summary>A DVD+RW: always writable and erasable.</summary>
    public class Disc
    {
        internal Disc(Drive drive)
        {
            Drive = drive;
            IsEmpty = true;
        }

        internal Drive Drive { get; private set; }

        public bool IsWritable
        {
            get { return true; }
        }

        public bool IsErasable
        {
            get { return true; }
        }

        public bool IsEmpty { get; internal set; }

        public MediumType MediumType
        {
            get { return MediumType.DvdPlusRw; }
        }

        /// <summary>A single-layer DVD+RW: 2,295,104 sectors of 2048 bytes.</summary>
        public long CapacityBytes
        {
            get { return 2295104L * 2048; }
        }
    }

    public static class Utils
    {
        private static readonly string[] s_mediumNames = { "CD-R", "CD-RW", "DVD-R", "DVD-RW", "DVD+R", "DVD+RW" };

        public static string MediumTypeToString(MediumType type)
        {
            return s_mediumNames[(int)type];
        }
    }

    public static class Constants
    {
        public static class DefaultDataBurnOptions
        {
            public const Types.WriteMode WriteMode = Types.WriteMode.SessionAtOnce;
            public const Types.UDFVersion UDFVersion = Types.UDFVersion.Udf102;
        }
    }
}
