/*
 * Keeps per-operation usage statistics, a file count and a data size for each StatisticType,
 * persisted through PPApp.Instance under keys from Globals. UpdateStatistic adds to the stored
 * totals; the scan worker, for example, passes the result of a successful scan as the count of
 * detected violations with a size of zero. ResetStatistic zeroes the totals, HasStatistics tells
 * whether any count is positive, and the getters read the totals back for display next to the
 * labels that GetStatisticTypeDescription fills.
 */
using System;
using Ash_Lang2.Interop;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.classes;

namespace PrivacyProtector.wizard.classes
{
  public class StatisticsManager
  {
    #region Nested type: StatisticType

    /// <summary>
    /// Each member maps to one count key and, for the file operations only, one size key; a new
    /// member needs cases in both key methods and in GetStatisticTypeDescription.
    /// </summary>
    public enum StatisticType
    {
      st_decrypt_files,
      st_encrypt_files,
      st_delete_files,
      st_mail_files,
      st_burn_files,
      st_scan_system,
      st_clean_system
    }

    #endregion

    /// <summary>
    /// Zeroes every stored total by walking all StatisticType values and both of their keys.
    /// </summary>
    public void ResetStatistic()
    {
      foreach (StatisticType t in Enum.GetValues(typeof(StatisticType)))
      {
        string sKey = this.GetFileCountKey(t);
        // Only values that load above zero are rewritten, so entries already at zero or below are
        // left untouched.
        if (PPApp.Instance.LoadInt64(sKey, -1) > 0)
        {
          PPApp.Instance.StoreInt64(sKey, 0);
        }
        sKey = this.GetDataSizeKey(t);
        if (PPApp.Instance.LoadInt64(sKey, -1) > 0)
        {
          PPApp.Instance.StoreInt64(sKey, (Int64)0);
        }
      } // end foreach (StatisticType t in Enum.GetValues(typeof(StatisticType)))
    } // end public void ResetStatistic()

    /// <summary>
    /// Looks at file counts only: a type with a positive data size but a zero count does not count
    /// as having statistics.
    /// </summary>
    public bool HasStatistics()
    {
      foreach (StatisticType t in Enum.GetValues(typeof(StatisticType)))
      {
        string sKey = this.GetFileCountKey(t);
        if (PPApp.Instance.LoadInt64(sKey, 0) > 0)
        {
          return true;
        }
      } // end foreach (StatisticType t in Enum.GetValues(typeof(StatisticType)))
      return false;
    } // end public bool HasStatistics()

    /// <summary>
    /// Reads the running total for the type; the default of 0 is returned when nothing is loaded.
    /// </summary>
    public Int64 GetFileCountValue(StatisticType type)
    {
      string sKey = this.GetFileCountKey(type);
      return PPApp.Instance.LoadInt64(sKey, 0);
    } // end public Int64 GetFileCountValue(StatisticType type)

    public Int64 GetDataSizeValue(StatisticType type)
    {
      string sKey = this.GetDataSizeKey(type);
      return PPApp.Instance.LoadInt64(sKey, 0);
    } // end public Int64 GetDataSizeValue(StatisticType type)

    /// <summary>
    /// Binds a translated caption to the label's Content property through Lang._to, with the
    /// English text as the fallback; an unlisted type gives null and leaves the label untouched.
    /// </summary>
    public TranslationObject GetStatisticTypeDescription(StatisticType type, System.Windows.Controls.Label target)
    {
      switch (type)
      {
        case StatisticType.st_encrypt_files:
          return Lang._to("PrivacyProtector.Statistics.EncryptFiles.Count",
            "Encrypted files",
            target, System.Windows.Controls.Label.ContentProperty);
        case StatisticType.st_delete_files:
          return Lang._to("PrivacyProtector.Statistics.DeleteFiles.Count",
            "Deleted files",
            target, System.Windows.Controls.Label.ContentProperty);
        case StatisticType.st_mail_files:
          return Lang._to("PrivacyProtector.Statistics.MailedFiles.Count",
            "Files sent via mail",
            target, System.Windows.Controls.Label.ContentProperty);
        case StatisticType.st_burn_files:
          return Lang._to("PrivacyProtector.Statistics.BurnedFiles.Count",
            "Burned files to disc",
            target, System.Windows.Controls.Label.ContentProperty);
        case StatisticType.st_scan_system:
          return Lang._to("PrivacyProtector.Statistics.FoundPrivacyViolations.Count",
            "Detected violations of privacy",
            target, System.Windows.Controls.Label.ContentProperty);
        case StatisticType.st_clean_system:
          return Lang._to("PrivacyProtector.Statistics.CleanedPrivacyViolations.Count",
            "Removed privacy violations",
            target, System.Windows.Controls.Label.ContentProperty);
        case StatisticType.st_decrypt_files:
          return Lang._to("PrivacyProtector.Statistics.DecryptedFiles.Count",
            "Decrypted files",
            target, System.Windows.Controls.Label.ContentProperty);
        default:
          return null;
      } // end switch (type)
    } // end public TranslationObject GetStatisticTypeDescription(StatisticType type, System.Windows.Controls.Label target)

    /// <summary>
    /// Maps a type to its persisted count key; every current member has a case, and an unknown
    /// value yields an empty string.
    /// </summary>
    private string GetFileCountKey(StatisticType type)
    {
      string sKey = "";
      switch (type)
      {
        case StatisticType.st_encrypt_files:
          sKey = Globals.REG_STATISTIC_ENCRYPTFILESCOUNT; break;
        case StatisticType.st_delete_files:
          sKey = Globals.REG_STATISTIC_DELETEFILESCOUNT; break;
        case StatisticType.st_mail_files:
          sKey = Globals.REG_STATISTIC_MAILFILESCOUNT; break;
        case StatisticType.st_burn_files:
          sKey = Globals.REG_STATISTIC_BURNFILESCOUNT; break;
        case StatisticType.st_scan_system:
          sKey = Globals.REG_STATISTIC_SCANSYSTEM; break;
        case StatisticType.st_clean_system:
          sKey = Globals.REG_STATISTIC_CLEANSYSTEM; break;
        case StatisticType.st_decrypt_files:
          sKey = Globals.REG_STATISTIC_DECRYPTFILESCOUNT; break;
      }
      return sKey;
    } // end private string GetFileCountKey(StatisticType type)

    /// <summary>
    /// Only the file operations have a size key; st_scan_system and st_clean_system fall through
    /// and return an empty string, which UpdateStatistic uses to skip the size update.
    /// </summary>
    private string GetDataSizeKey(StatisticType type)
    {
      string sKey = "";
      switch (type)
      {
        case StatisticType.st_encrypt_files:
          sKey = Globals.REG_STATISTIC_ENCRYPTFILESSIZE; break;
        case StatisticType.st_delete_files:
          sKey = Globals.REG_STATISTIC_DELETEFILESSIZE; break;
        case StatisticType.st_mail_files:
          sKey = Globals.REG_STATISTIC_MAILFILESSIZE; break;
        case StatisticType.st_burn_files:
          sKey = Globals.REG_STATISTIC_BURNFILESSIZE; break;
        case StatisticType.st_decrypt_files:
          sKey = Globals.REG_STATISTIC_DECRYPTFILESSIZE; break;
      }
      return sKey;
    } // end private string GetDataSizeKey(StatisticType type)

    /// <summary>
    /// Adds to the stored totals rather than replacing them: with 5 stored and nFileCount 3, the
    /// count key becomes 8.
    /// </summary>
    public void UpdateStatistic(StatisticType type, int nFileCount, Int64 nDataSize)
    {
      string sFileCountKey = this.GetFileCountKey(type);
      string sDataSizeKey = this.GetDataSizeKey(type);
      // An empty key means the type has no such statistic, so nothing is loaded or stored for it.
      if (sFileCountKey.Length > 0)
      {
        Int64 n64Value = PPApp.Instance.LoadInt(sFileCountKey, 0);
        n64Value += nFileCount;
        PPApp.Instance.StoreInt64(sFileCountKey, n64Value);
      } // end if (sFileCountKey.Length > 0)
      // For scan and clean types the size key is empty, so nDataSize is ignored even when it is
      // not zero.
      if (sDataSizeKey.Length > 0)
      {
        Int64 n64Value = PPApp.Instance.LoadInt64(sDataSizeKey, 0);
        n64Value += nDataSize;
        PPApp.Instance.StoreInt64(sDataSizeKey, n64Value);
      } // end if (sDataSizeKey.Length > 0)
    } // end public void UpdateStatistic(StatisticType type, int nFileCount, Int64 nDataSize)
  }
}
