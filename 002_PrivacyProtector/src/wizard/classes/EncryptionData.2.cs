/*
 * Holds the settings of an encryption run (option flags, password source and output archive name)
 * and raises notifyPropertyChanged on each change so bound pages follow it. InitDefaultValues
 * loads the flags from the registry under the instance's prefix and derives a default output name,
 * and StoreDefaultValues writes them back. The naming helpers strip the self-extract and save
 * extensions, append the one now chosen and probe the destination folder for a free name. The burn
 * variant checks a disc's capacity against the measured archive size, and the mail variant turns
 * self-extraction off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using PrivacyProtector.classes;
using PrivacyProtector.classes.utils;
using PrivacyProtector.Interop.classes;

using Ash_Lang2.Interop;
using Peru;
using Uri = Peru.Uri;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class EncryptionData : FileSelectorData
    {
        // conatined flags
        private bool m_deleteArchiveAfterBurn = true;

        private bool m_deleteOriginalFiles;
        private bool m_verify = true;
        private bool m_compress = true;
        /// <summary>
        /// Raw self-extract choice. Read it through MakeSelfExtract, which also requires
        /// m_AllowSelfextract. Both are protected so the mail variant can clear them.
        /// </summary>
        protected bool m_MakeSelfExtract;
        protected bool m_AllowSelfextract = true;
        protected bool m_AllowDeleteAfterBurn;

        // password options
        private string m_sPassword = "";

        /// <summary>
        /// Key file and key drive locations. The matching *String properties convert them to native
        /// paths and give "" for null.
        /// </summary>
        private Uri m_passwordFileUri;
        private Uri m_passwordDriveUri;

        /// <summary>
        /// The password source is kept as three flags. The setters below keep at most one of them
        /// true, but all three can end up false.
        /// </summary>
        private bool m_bPassWordIsFile;
        private bool m_bPassWordIsDrive;
        private bool m_bPassWordIsString = true;

        // destination file
        private string m_outputFilename;

        private bool m_bIsPasswordVisible;

        public EncryptionData(string sRegistryPrefix)
            : base(sRegistryPrefix)
        {
        }

        /// <summary>
        /// The result is that of CheckOutputFilesAvailable. It is combined through &amp;=, so any
        /// further check ANDed in the same way can only turn it false.
        /// </summary>
        public bool CheckEncryptionPossible()
        {
            bool ok = true;
            ok &= CheckOutputFilesAvailable();

            return ok;
        }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            // "Securely delete original files": the workers delete the originals with wipe.
            WipeFilesChecked = true;

            m_bIsPasswordVisible = false;

            // Each flag is read under m_sRegistryPrefix, so each instance keeps its own copy. The
            // second argument is the value used when the key is absent.
            m_deleteArchiveAfterBurn = PPApp.Instance.LoadBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_DELETEAFTERBURN, true);
            m_deleteOriginalFiles = PPApp.Instance.LoadBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_DELETEORIGINALS, false);
            m_verify = PPApp.Instance.LoadBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_VERIFY, true);
            m_compress = PPApp.Instance.LoadBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_COMPRESS, true);
            m_MakeSelfExtract = PPApp.Instance.LoadBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_MAKESELFEXTRACT, false);
            // The permission flags are not persisted. Every init allows self-extract and disallows
            // delete-after-burn, and subclasses adjust them afterwards.
            m_AllowSelfextract = true;
            m_AllowDeleteAfterBurn = false;
            m_sPassword = "";

            // The password type key has no prefix, so all instances share one setting. The stored
            // int is cast straight to PassType.
            var passTypeFromRegistry = (PPEncoderObject.PassType)PPApp.Instance.LoadInt(Globals.REG_ENCRYPT_PASSWORDTYPE, (int)PPEncoderObject.PassType.ptString);

            // A stored value matching one of the three types sets exactly that flag. Any other
            // value leaves all three false.
            m_bPassWordIsString = (passTypeFromRegistry == PPEncoderObject.PassType.ptString);
            m_bPassWordIsFile = (passTypeFromRegistry == PPEncoderObject.PassType.ptUri);
            m_bPassWordIsDrive = (passTypeFromRegistry == PPEncoderObject.PassType.ptDrive);
            // This runs last because it reads m_MakeSelfExtract, loaded above, to choose between
            // .exe and the save extension.
            m_outputFilename = GenerateDefaultName(true, m_MakeSelfExtract);
        }

        public override void StoreDefaultValues()
        {
            base.StoreDefaultValues();

            // Mirrors the keys read in InitDefaultValues. The permission flags and the password
            // text are not written.
            PPApp.Instance.StoreBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_DELETEAFTERBURN, m_deleteArchiveAfterBurn);
            PPApp.Instance.StoreBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_DELETEORIGINALS, m_deleteOriginalFiles);
            PPApp.Instance.StoreBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_VERIFY, m_verify);
            PPApp.Instance.StoreBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_COMPRESS, m_compress);
            PPApp.Instance.StoreBool(m_sRegistryPrefix + Globals.REG_ENCRYPT_MAKESELFEXTRACT, m_MakeSelfExtract);

            // File outranks drive if both flags are true. With neither set, ptString is stored.
            // The PasswordType getter uses the same order.
            var passTypeFromRegistry = PPEncoderObject.PassType.ptString;
            if (m_bPassWordIsFile) passTypeFromRegistry = PPEncoderObject.PassType.ptUri;
            else if (m_bPassWordIsDrive) passTypeFromRegistry = PPEncoderObject.PassType.ptDrive;
            PPApp.Instance.StoreInt(Globals.REG_ENCRYPT_PASSWORDTYPE, (int)passTypeFromRegistry);
        }

        /// <summary>
        /// Repeatedly cuts a trailing .exe or the save extension, trimming dots after each cut, and
        /// stops at the first other extension. Matching is ordinal and case-sensitive. Example:
        /// "report.exe.exe." loses both ".exe" and gives "report", while "data.txt.exe" gives
        /// "data.txt". A name that is only ".exe" comes back empty.
        /// </summary>
        public string RemoveAllPPRelatedExtendions(string sFileName)
        {
            var ppExtension = PPApp.Instance.GetFileExtensionSave();
            var sName = sFileName;
            // Trailing dots are trimmed first. Otherwise the last "." would sit at the very end,
            // Substring would give ".", which matches nothing, and the loop would stop early.
            sName = sName.TrimEnd('.');
            var nPos = sName.LastIndexOf(".", StringComparison.Ordinal);
            while (nPos >= 0)
            {
                var ext = sName.Substring(nPos);
                if ((0 == String.Compare(ext, ".exe", StringComparison.Ordinal)) ||
                    (0 == String.Compare(ext, ppExtension, StringComparison.Ordinal)))
                {
                    sName = sName.Substring(0, nPos);
                    sName = sName.TrimEnd('.');
                    nPos = sName.LastIndexOf(".", StringComparison.Ordinal);
                }
                else
                {
                    nPos = -1;
                }
            }
            return sName;
        }

        /// <summary>
        /// Overwrites whatever the user typed with a fresh unique default. It reads the raw
        /// m_MakeSelfExtract field, not the MakeSelfExtract property.
        /// </summary>
        public void AutoInitDefaultName()
        {
            OutputFilename = this.GenerateDefaultName(true, m_MakeSelfExtract);
        }

        /// <summary>
        /// Returns only a file name, checked against DestinationFolderUri. It tries
        /// sName+sExtension first, then sName(1) up to sName(99). Example: with "a.exe" and
        /// "a(1).exe" present, the result is "a(2).exe". If every candidate up to (99) exists, the
        /// postfix is dropped and the plain name is returned.
        /// </summary>
        public string GenerateUniqueName(string sName, string sExtension)
        {
            string sRet = sName;

            string fileNumberPostfix = "";
            int count = 1;
            var destUri = new Uri(DestinationFolderUri, Pathes.NativePathToUri(sRet + fileNumberPostfix + sExtension));
            while (Peru.System.FileExists(destUri) && count < 100)
            {
                fileNumberPostfix = "(" + count.ToString() + ")";
                destUri = new Uri(DestinationFolderUri, Pathes.NativePathToUri(sRet + fileNumberPostfix + sExtension));
                count++;
            }

            if (Peru.System.FileExists(destUri)) fileNumberPostfix = "";
            sRet = sRet + fileNumberPostfix + sExtension;

            return sRet;
        }

        /// <summary>
        /// The stem is the stored destination name, or the localized default when unset. If exactly
        /// one file was collected, that file's name minus its last extension is used instead.
        /// Leftover .exe or save extensions are then stripped and the extension for bSelfExtract
        /// appended. Example: single file "report.docx", self-extract, "report.exe" present, unique
        /// name requested, gives "report(1).exe".
        /// </summary>
        public string GenerateDefaultName(bool bCreateUniqueName, bool bSelfExtract)
        {
            var sName = PPApp.Instance.LoadString(Globals.REG_ENCRYPT_DESTFILENAME,
                Lang._("PrivacyProtector.Encryption.DestFilename", "My archive"));

            string sExt;
            if (bSelfExtract)
            {
                sExt = ".exe";
            }
            else
            {
                sExt = PPApp.Instance.GetFileExtensionSave();
            }

            if (_OutputFileListOk.Count == 1)
            {
                string sSrcName = _OutputFileListOk[0].Filename;
                var nPos = sSrcName.LastIndexOf(".", StringComparison.Ordinal);
                // nPos > 0 keeps a name whose only dot is its first character, such as ".profile",
                // whole.
                if (nPos > 0)
                {
                    sSrcName = sSrcName.Substring(0, nPos);
                }
                sName = sSrcName;
            }

            sName = RemoveAllPPRelatedExtendions(sName);
            if (bCreateUniqueName)
            {
                sName = GenerateUniqueName(sName, sExt);
            }
            else
            {
                sName = sName + sExt;
            }
            return sName;
        }

        /// <summary>
        /// Brings the user's OutputFilename in line with the extension for bSelfExtract. An empty
        /// stem is replaced by the default name. That default already carries an extension, so it
        /// is stripped again before the new one is added. Example: "backup.exe" with bSelfExtract
        /// false becomes "backup" plus the save extension.
        /// </summary>
        public void AutocorrectFileName(bool bSelfExtract, bool bCreateUniqueName)
        {
            string sName = OutputFilename;
            sName = RemoveAllPPRelatedExtendions(sName);

            if (sName.Length == 0)
            {
                sName = GenerateDefaultName(false, bSelfExtract);
            }
            sName = RemoveAllPPRelatedExtendions(sName);

            var sExt = bSelfExtract ? ".exe" : PPApp.Instance.GetFileExtensionSave();
            if (bCreateUniqueName)
            {
                sName = GenerateUniqueName(sName, sExt);
            }
            else
            {
                sName = sName + sExt;
            }
            OutputFilename = sName;
        }

        #region public properties

        public bool DeleteArchiveAfterBurn
        {
            get { return m_deleteArchiveAfterBurn; }
            set
            {
                m_deleteArchiveAfterBurn = value;
                notifyPropertyChanged("DeleteArchiveAfterBurn");
            }
        }

        public bool DeleteOriginalFiles
        {
            get { return m_deleteOriginalFiles; }
            set
            {
                m_deleteOriginalFiles = value;
                notifyPropertyChanged("DeleteOriginalFiles");
            }
        }

        public bool Verify
        {
            get { return m_verify; }
            set
            {
                m_verify = value;
                notifyPropertyChanged("Verify");
            }
        }

        public bool Compress
        {
            get { return m_compress; }
            set
            {
                m_compress = value;
                notifyPropertyChanged("Compress");
            }
        }

        /// <summary>
        /// Reads true only while self-extraction is allowed. While it is disallowed, any assignment
        /// stores false.
        /// </summary>
        public bool MakeSelfExtract
        {
            get { return m_MakeSelfExtract && AllowSelfExtract; }
            set
            {
                if (AllowSelfExtract)
                {
                    m_MakeSelfExtract = value;
                }
                else
                {
                    m_MakeSelfExtract = false;
                }
                notifyPropertyChanged("MakeSelfExtract");
            }
        }

        public bool AllowDeleteAfterBurn
        {
            get { return m_AllowDeleteAfterBurn; }
            set
            {
                m_AllowDeleteAfterBurn = value;
                notifyPropertyChanged("AllowDeleteAfterBurn");
            }
        }

        public bool AllowSelfExtract
        {
            get { return m_AllowSelfextract; }
            set
            {
                m_AllowSelfextract = value;
                notifyPropertyChanged("AllowSelfExtract");
            }
        }

        /// <summary>
        /// Returns the password text, or the native path of the key file or key drive. Whenever
        /// neither the string flag nor the file flag is set, including when all three are false, it
        /// falls through to the drive path.
        /// </summary>
        public string ResultPassword
        {
            get
            {
                if (m_bPassWordIsString) return PasswordString;
                if (m_bPassWordIsFile) return PasswordFileString;
                return PasswordDriveString;
            }
        }

        public string PasswordString
        {
            get { return m_sPassword; }
            set
            {
                m_sPassword = value;
                notifyPropertyChanged("PasswordString");
            }
        }

        /// <summary>
        /// Raises the PasswordFileString change, since that property reads the same field.
        /// </summary>
        public Uri PasswordFileUri
        {
            get { return m_passwordFileUri; }
            set
            {
                m_passwordFileUri = value;
                notifyPropertyChanged("PasswordFileString");
            }
        }

        public string PasswordFileString
        {
            get
            {
                // A null from the conversion becomes "", so this view never returns null.
                string sPath = Pathes.UriToNativePath(m_passwordFileUri);
                if (sPath == null) sPath = "";
                return sPath;
            }
            set
            {
                m_passwordFileUri = Pathes.NativePathToUri(value);
                notifyPropertyChanged("PasswordFileString");
            }
        }

        public Uri PasswordDriveUri
        {
            get { return m_passwordDriveUri; }
            set
            {
                m_passwordDriveUri = value;
                notifyPropertyChanged("PasswordDriveString");
            }
        }

        public string PasswordDriveString
        {
            get
            {
                string sPath = Pathes.UriToNativePath(m_passwordDriveUri);
                if (sPath == null) sPath = "";
                return sPath;
            }
            set
            {
                m_passwordDriveUri = Pathes.NativePathToUri(value);
                notifyPropertyChanged("PasswordDriveString");
            }
        }

        public bool IsPasswordVisible
        {
            get { return m_bIsPasswordVisible; }
            set
            {
                m_bIsPasswordVisible = value;
                notifyPropertyChanged("IsPasswordVisible");
            }
        }

        /// <summary>
        /// Setting true clears the other two flags, keeping the choice exclusive. Setting false
        /// clears only this flag and can leave none set. PasswordType is notified each time because
        /// it is derived from the flags.
        /// </summary>
        public bool PasswordIsDriveType
        {
            get { return m_bPassWordIsDrive; }
            set
            {
                m_bPassWordIsDrive = value;
                if (m_bPassWordIsDrive)
                {
                    m_bPassWordIsFile = false;
                    m_bPassWordIsString = false;
                    notifyPropertyChanged("PasswordIsFileType");
                    notifyPropertyChanged("PasswordIsStringType");
                }
                notifyPropertyChanged("PasswordType");
                notifyPropertyChanged("PasswordIsDriveType");
            }
        }

        /// <summary>
        /// Follows the same exclusive-flag rule as PasswordIsDriveType, for the key-file source.
        /// </summary>
        public bool PasswordIsFileType
        {
            get { return m_bPassWordIsFile; }
            set
            {
                m_bPassWordIsFile = value;
                if (m_bPassWordIsFile)
                {
                    m_bPassWordIsDrive = false;
                    m_bPassWordIsString = false;
                    notifyPropertyChanged("PasswordIsDriveType");
                    notifyPropertyChanged("PasswordIsStringType");
                }
                notifyPropertyChanged("PasswordType");
                notifyPropertyChanged("PasswordIsFileType");
            }
        }

        /// <summary>
        /// Follows the same exclusive-flag rule, for a typed password.
        /// </summary>
        public bool PasswordIsStringType
        {
            get { return m_bPassWordIsString; }
            set
            {
                m_bPassWordIsString = value;
                if (m_bPassWordIsString)
                {
                    m_bPassWordIsDrive = false;
                    m_bPassWordIsFile = false;
                    notifyPropertyChanged("PasswordIsDriveType");
                    notifyPropertyChanged("PasswordIsFileType");
                }
                notifyPropertyChanged("PasswordType");
                notifyPropertyChanged("PasswordIsStringType");
            }
        }


        public PPEncoderObject.PassType PasswordType
        {
            get
            {
                var passTypeFromRegistry = PPEncoderObject.PassType.ptString;
                if (m_bPassWordIsFile) passTypeFromRegistry = PPEncoderObject.PassType.ptUri;
                else if (m_bPassWordIsDrive) passTypeFromRegistry = PPEncoderObject.PassType.ptDrive;
                return passTypeFromRegistry;
            }
            set
            {
                var type = value;
                // A value outside the three known types clears all flags.
                m_bPassWordIsString = (type == PPEncoderObject.PassType.ptString);
                m_bPassWordIsFile = (type == PPEncoderObject.PassType.ptUri);
                m_bPassWordIsDrive = (type == PPEncoderObject.PassType.ptDrive);

                notifyPropertyChanged("PasswordType");
                notifyPropertyChanged("PasswordIsStringType");
                notifyPropertyChanged("PasswordIsFileType");
                notifyPropertyChanged("PasswordIsDriveType");
            }
        }


        public string OutputFilename
        {
            get { return m_outputFilename; }
            set
            {
                m_outputFilename = value;
                notifyPropertyChanged("OutputFilename");
            }
        }


        /// <summary>
        /// Built on each read, so it follows later changes to the folder or to OutputFilename.
        /// </summary>
        public Uri DestinationUri
        {
            get { return new Uri(DestinationFolderUri, Pathes.NativePathToUri(m_outputFilename)); }
        }

        #endregion PublicProperties

        /// <summary>
        /// Hook run before a new input list is applied. It is empty here, and the burn variant
        /// overrides it to reset its measured size.
        /// </summary>
        public virtual void CleanBurnData()
        {
        }

        public override void SetInputFileList(List<Uri> inputFileList)
        {
            // Called first so that burn state from the previous selection is dropped before the
            // new list is set.
            CleanBurnData();
            base.SetInputFileList(inputFileList);
        }

        #region wizard page numbering

        public string DestinationPageDescription { get; set; }

        public int DestinationPageNumber { get; set; }

        public string PasswordPageDescription { get; set; }
        public int PasswordPageNumber { get; set; }

        #endregion wizard page numbering
    }

    /// <summary>
    /// Adds disc-burn state: the archive's measured size, the chosen drive, the disc title and a
    /// drive-change callback.
    /// </summary>
    [DesignerCategory("Code")]
    public class EncryptionBurnDiscData : EncryptionData
    {
        /// <summary>
        /// Archive size in bytes. It stays 0 until UdpateFilesToBurnData measures it, and returns
        /// to 0 when defaults reload or the input list changes.
        /// </summary>
        private long m_nBurnDataFileSize;

        private bool _hasBurnStageFinished;

        public EncryptionBurnDiscData(string sRegistryPrefix)
            : base(sRegistryPrefix)
        {
            _hasBurnStageFinished = false;
            DiscTitle = Lang._("PrivacyProtector.DataDisc.DefaultTitle", "My data disc");
            m_nBurnDataFileSize = 0;
        }

        public bool HasBurnStageFinished
        {
            get { return _hasBurnStageFinished; }
            set { _hasBurnStageFinished = value; }
        }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();
            m_nBurnDataFileSize = 0;
            DiscTitle = Lang._("PrivacyProtector.DataDisc.DefaultTitle", "My data disc");
        }

        public override void StoreDefaultValues()
        {
            base.StoreDefaultValues();
        }

        public override void CleanBurnData()
        {
            m_nBurnDataFileSize = 0;
        }

        public void UdpateFilesToBurnData()
        {
            // Measures the file now at DestinationUri, so it must run after the archive is
            // written. A later change of OutputFilename is not reflected.
            m_nBurnDataFileSize = Peru.System.GetFileSize(DestinationUri);
        }

        public long BurnDataSize
        {
            get { return m_nBurnDataFileSize; }
        }


        public DriveItem SelectedDestinationDrive { get; set; }

        private Adav2.Interop.ADAV.DriveChangedCallback _driveChangedCallback;
        /// <summary>
        /// Registers the delegate with ADAV only when it differs from the stored one. It keeps the
        /// delegate only if registration returns true, so a failed call leaves the previous
        /// callback stored.
        /// </summary>
        public Adav2.Interop.ADAV.DriveChangedCallback DriveChangedCallback
        {
            get { return _driveChangedCallback; }
            set
            {
                if (_driveChangedCallback != value)
                    if (Adav2.Interop.ADAV.SetDriveChangedCallback(value))
                        _driveChangedCallback = value;
            }
        }

        /// <summary>
        /// Accepts a drive only if it holds a disc that is writable or erasable, with CapacityBytes
        /// at least the measured size. Taking object lets anything that is not a DriveItem fail the
        /// cast and be rejected. Example: while the size is still 0, any writable disc passes.
        /// </summary>
        public bool driveOkCheck(object driveToCheck)
        {
            var drive = driveToCheck as DriveItem;
            if (drive == null || !drive.HasDisc) return false;
            if (drive.Disc == null) return false;
            if ((!drive.Disc.IsWritable) && (!drive.Disc.IsErasable)) return false;
            if (drive.Disc.CapacityBytes < m_nBurnDataFileSize) return false;
            return true;
        }

        #region wizard page numbering

        public string SelectDiscDrivePageDescription { get; set; }

        public int SelectDiscDrivePageNumber { get; set; }

        public string BurnStatusPageDescription { get; set; }

        public int BurnStatusPageNumber { get; set; }

        public string DiscTitle
        {
            get;
            set;
        }

        #endregion wizard page numbering
    }

    /// <summary>
    /// Mail variant with recipient and subject fields and self-extraction disabled.
    /// </summary>
    [DesignerCategory("Code")]
    public class EncryptionMailData : EncryptionData
    {
        private string _Receipient = "";
        private string _Subject = "";

        public EncryptionMailData(string sRegistryPrefix)
            : base(sRegistryPrefix)
        {
        }

        public override void InitDefaultValues()
        {
            base.InitDefaultValues();

            // Runs after the base loaded m_MakeSelfExtract from the registry and overrides it.
            // From then on MakeSelfExtract reads false and its setter stores false.
            this.m_AllowSelfextract = false;
            this.m_MakeSelfExtract = false;
        }

        public override void StoreDefaultValues()
        {
            base.StoreDefaultValues();
        }

        public string ReceipientString
        {
            get { return _Receipient; }
            set
            {
                _Receipient = value;
                notifyPropertyChanged("ReceipientString");
            }
        }

        public string SubjectString
        {
            get { return _Subject; }
            set
            {
                _Subject = value;
                notifyPropertyChanged("SubjectString");
            }
        }

        #region wizard page numbering

        public string MailSettingsPageDescription { get; set; }

        public int MailSettingsPageNumber { get; set; }


        #endregion wizard page numbering
    }
}
