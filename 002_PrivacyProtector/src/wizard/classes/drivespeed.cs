/*
 * A bindable item describing a drive speed. It holds a numeric speed plus either a fixed display
 * text or a unit, and ToString renders it for display, preferring the fixed text when one was
 * given.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Peru;
using PrivacyProtector.Interop.classes;
using Adav2.Interop;
using Adav2.Interop.Types;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class DriveSpeed  : BaseBindingItem {

        private string formatedText;
        /// <summary>
        /// Defaults to Factor, so an item built with the text constructor keeps Factor as its unit.
        /// </summary>
        private DriveSpeedUnits driveSpeedUnit = DriveSpeedUnits.Factor;

        public DriveSpeed(Double speed, DriveSpeedUnits driveSpeedUnit)
        {
            Speed = speed;
            this.driveSpeedUnit = driveSpeedUnit;
        }

        public DriveSpeed(Double speed, String text)
        {
            Speed = speed;
            formatedText = text;
        }

        public Double Speed { get; set; }

        public DriveSpeedUnits DriveSpeedUnits
        {
            get
            {
                return driveSpeedUnit;
            }
            set { driveSpeedUnit = value; }
        }

        public override string ToString()
        {           
            // The fixed text wins whenever it is non-null, whatever the unit.
            if (formatedText != null)
                return formatedText;
                
            // "0.#" keeps at most one decimal and drops a trailing zero, so 4.0 shows as "4x" and
            // 1.5 as "1.5x".
            if (driveSpeedUnit == DriveSpeedUnits.Factor)
                return String.Format("{0:0.#}x", this.Speed);
            else if (driveSpeedUnit == DriveSpeedUnits.KB_s)
                return String.Format("{0:0.#}kB/s", this.Speed);

            // Any other unit is shown by its enum name alone, without the speed.
            return driveSpeedUnit.ToString();
        }
    }
}
