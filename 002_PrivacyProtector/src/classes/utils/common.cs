using System.Globalization;

namespace PrivacyProtector.classes.utils
{
    public static class common
    {
        private static readonly string[] s_aUnits = { " Bytes", " KB", " MB", " GB", " TB" };

        /// <summary>
        /// Splits a byte count into a number and its unit, in steps of 1024: 1536 gives "1.5" and
        /// " KB". The unit starts with its space, so the two can be shown joined.
        /// </summary>
        public static void bytesToDisplayData(long nBytes, ref string sValue, ref string sUnit)
        {
            double fValue = nBytes;
            int nUnit = 0;
            while (fValue >= 1024 && nUnit < s_aUnits.Length - 1)
            {
                fValue /= 1024;
                nUnit++;
            }
            sValue = fValue.ToString(nUnit == 0 ? "0" : "0.##", CultureInfo.CurrentCulture);
            sUnit = s_aUnits[nUnit];
        }

        /// <summary>
        /// Case-sensitive; a null uri or scheme gives false.
        /// </summary>
        public static bool uriHasScheme(Peru.Uri uri, string sScheme)
        {
            return uri != null && uri.Scheme != null && uri.Scheme.CompareTo(sScheme) == 0;
        }
    }
}
