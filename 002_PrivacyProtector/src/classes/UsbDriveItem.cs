namespace PrivacyProtector.classes
{
    /// <summary>
    /// A removable drive as UsbManager last read it: its letter ("E:"; a mount point elsewhere),
    /// label, free bytes and whether the key file lies in its root.
    /// </summary>
    public class UsbDriveItem
    {
        public enum PasswordState
        {
            pw_NoPassword,
            pw_Password
        }

        public UsbDriveItem(string sDriveLetter, string sVolumeLabel, long nFreeSpace, PasswordState state)
        {
            DriveLetter = sDriveLetter;
            VolumeLabel = sVolumeLabel;
            FreeSpace = nFreeSpace;
            State = state;
        }

        public string DriveLetter { get; private set; }

        public string VolumeLabel { get; private set; }

        public long FreeSpace { get; private set; }

        public PasswordState State { get; private set; }
    }
}
