using System;
using System.Linq;

using Adav2.Interop;
using Adav2.Interop.Types;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// One recorder of the disc library as the burn wizard sees it. Drive and disc state are read
    /// from the base drive each time, so they follow a disc being inserted or loaded.
    /// </summary>
    public class DriveItem
    {
        public DriveItem(Drive baseDrive)
        {
            BaseDrive = baseDrive;
        }

        public Drive BaseDrive { get; private set; }

        /// <summary>
        /// The drive's path; it is also the parameter of the page's open-tray command.
        /// </summary>
        public string DriveLetter
        {
            get { return BaseDrive.Path; }
        }

        public string Name
        {
            get { return BaseDrive.Name; }
        }

        public bool IsLoading
        {
            get { return BaseDrive.IsLoading; }
        }

        public bool HasDisc
        {
            get { return BaseDrive.HasDisc; }
        }

        public Disc Disc
        {
            get { return BaseDrive.Disc; }
        }

        /// <summary>
        /// The fastest speed the drive offers for the disc it holds; 0 when it names none.
        /// </summary>
        public DriveSpeed SelectedDriveSpeed
        {
            get
            {
                double[] aSpeeds = BaseDrive.WriteSpeeds;
                return new DriveSpeed(aSpeeds.Length > 0 ? aSpeeds.Max() : 0.0, DriveSpeedUnits.Factor);
            }
        }

        public void OpenTray()
        {
            BaseDrive.OpenTray();
        }
    }
}
