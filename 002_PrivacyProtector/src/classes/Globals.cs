/*
 * Holds only constants, grouped as window geometry and start state, wizard data prefixes with the
 * keys stored under them, statistics, help topic parts, file dialog settings and the key file
 * name. Callers join the pieces, e.g. REG_ENCRYPT_BASEKEY + REG_ENCRYPT_COMPRESS gives
 * "Encrypt\Compress", and a help prefix + a page topic gives "encrypt_fileselection". The file
 * dialog filter uses the usual "description|pattern" pairs: encrypted *.ppx files first, then all
 * files. Because stored values are found by these strings, renaming one makes data saved under the
 * old string unreachable under the new name.
 */
namespace PrivacyProtector.classes
{
    /// <summary>
    /// Settings keys, help topics, file dialog filters and file names used all over the program.
    /// The *_BASEKEY values are prefixes of the keys a wizard's data stores.
    /// </summary>
    public static class Globals
    {
        // main window
        public const string REG_WINDOW_RECT_X = @"Window\X";
        /// <summary>
        /// Each window key sits under the same "Window\" segment as REG_WINDOW_RECT_X.
        /// </summary>
        public const string REG_WINDOW_RECT_Y = @"Window\Y";
        public const string REG_WINDOW_RECT_WIDTH = @"Window\Width";
        public const string REG_WINDOW_RECT_HEIGHT = @"Window\Height";
        /// <summary>
        /// Stores whether the window was maximized, separately from its rectangle.
        /// </summary>
        public const string REG_WINDOW_MAXIMIZED = @"Window\Maximized";
        /// <summary>
        /// Top-level keys with no segment.
        /// </summary>
        public const string REG_FIRSTSTART = "FirstStart";
        public const string REG_CURRENT_LANGUAGE = "CurrentLanguage";

        // wizard data prefixes
        public const string REG_ENCRYPT_BASEKEY = @"Encrypt\";
        /// <summary>
        /// Every prefix ends in a backslash, so an appended key forms a sub path, e.g.
        /// "EncryptToDisc\Verify".
        /// </summary>
        public const string REG_ENCRYPTTODISC_BASEKEY = @"EncryptToDisc\";
        public const string REG_ENCRYPTMAIL_BASEKEY = @"EncryptMail\";
        public const string REG_DECRYPT_BASEKEY = @"Decrypt\";
        public const string REG_DELETEFILE_BASEKEY = @"DeleteFile\";
        /// <summary>
        /// The value is "CleanSystem\" despite the constant's name; it is a different key from
        /// REG_STATISTIC_CLEANSYSTEM.
        /// </summary>
        public const string REG_CLEANDATA_BASEKEY = @"CleanSystem\";

        // keys below a prefix
        public const string REG_DECRYPT_DESTURI = "DestinationUri";
        /// <summary>
        /// Stored under whichever wizard prefix the caller puts in front.
        /// </summary>
        public const string REG_FILESELECTOR_BASEURI = "FileSelectorBaseUri";
        /// <summary>
        /// Stored under REG_DELETEFILE_BASEKEY, together with REG_DELETEFILE_DEFERTOREBOOT.
        /// </summary>
        public const string REG_DELETEFILE_WIPE = "Wipe";
        public const string REG_DELETEFILE_DEFERTOREBOOT = "DeferToReboot";
        /// <summary>
        /// Like the keys after it, this one takes an encrypt prefix; the prefix decides which of
        /// the encrypt wizards it belongs to.
        /// </summary>
        public const string REG_ENCRYPT_DELETEAFTERBURN = "DeleteAfterBurn";
        public const string REG_ENCRYPT_DELETEORIGINALS = "DeleteOriginals";
        public const string REG_ENCRYPT_VERIFY = "Verify";
        public const string REG_ENCRYPT_COMPRESS = "Compress";
        public const string REG_ENCRYPT_MAKESELFEXTRACT = "MakeSelfExtract";
        public const string REG_ENCRYPT_PASSWORDTYPE = "PasswordType";
        public const string REG_ENCRYPT_DESTFILENAME = "DestinationFilename";

        // statistics
        public const string REG_STATISTIC_ENCRYPTFILESCOUNT = @"Statistic\EncryptFilesCount";
        /// <summary>
        /// Counts and sizes come in matching pairs per job kind, all under "Statistic\".
        /// </summary>
        public const string REG_STATISTIC_DELETEFILESCOUNT = @"Statistic\DeleteFilesCount";
        public const string REG_STATISTIC_MAILFILESCOUNT = @"Statistic\MailFilesCount";
        public const string REG_STATISTIC_BURNFILESCOUNT = @"Statistic\BurnFilesCount";
        public const string REG_STATISTIC_DECRYPTFILESCOUNT = @"Statistic\DecryptFilesCount";
        public const string REG_STATISTIC_ENCRYPTFILESSIZE = @"Statistic\EncryptFilesSize";
        public const string REG_STATISTIC_DELETEFILESSIZE = @"Statistic\DeleteFilesSize";
        public const string REG_STATISTIC_MAILFILESSIZE = @"Statistic\MailFilesSize";
        public const string REG_STATISTIC_BURNFILESSIZE = @"Statistic\BurnFilesSize";
        public const string REG_STATISTIC_DECRYPTFILESSIZE = @"Statistic\DecryptFilesSize";
        /// <summary>
        /// Scanning and cleaning keep one statistic each, with no size pair.
        /// </summary>
        public const string REG_STATISTIC_SCANSYSTEM = @"Statistic\ScanSystem";
        public const string REG_STATISTIC_CLEANSYSTEM = @"Statistic\CleanSystem";

        // help topics; a wizard's prefix goes before its page's topic
        public const string HelpIDPrefixEncryptWizard = "encrypt_";
        /// <summary>
        /// Each wizard prefix ends in "_", so prefix + page topic yields an id such as
        /// "encryptburn_driveselection".
        /// </summary>
        public const string HelpIDPrefixEncryptBurnWizard = "encryptburn_";
        public const string HelpIDPrefixEncryptMailWizard = "encryptmail_";
        public const string HelpIDPrefixDecryptWizard = "decrypt_";
        public const string HelpIDPrefixDeleteWizard = "delete_";
        /// <summary>
        /// The page topics below carry no prefix of their own and are shared between wizards.
        /// </summary>
        public const string HelpIDFileSelectionPage = "fileselection";
        public const string HelpIDDestinationPage = "destination";
        public const string HelpIDPasswordAndOptionsPage = "passwordandoptions";
        public const string HelpIDCryptingStatusPage = "cryptingstatus";
        public const string HelpIDDriveSelectionPage = "driveselection";
        public const string HelpIDBurnStatusPage = "burnstatus";
        public const string HelpIDMailSettingsPage = "mailsettings";
        public const string HelpIDEncryptedFileSelectionPage = "encryptedfileselection";
        public const string HelpIDDecryptionPasswordPage = "decryptionpassword";
        public const string HelpIDDecryptionOptionsPage = "decryptionoptions";
        public const string HelpIDDeleteFileStatusPage = "deletefilestatus";
        public const string HelpIDWrongPasswordPage = "wrongpassword";
        public const string HelpIDCreatePasswordDrivePage = "createpassworddrive";
        public const string HelpIDSystemCleanerPage = "systemcleaner";

        // file dialogs: the filter, and the keys of the folders they last showed
        public const string APP_FILEEXTENSIONFILTER = "Encrypted files (*.ppx)|*.ppx|All files (*.*)|*.*";
        /// <summary>
        /// Each key holds the folder that one file dialog showed last, separate per dialog.
        /// </summary>
        public const string OPENFILE_ENCRYPT_FILE = @"OpenFile\Encrypt";
        public const string OPENFILE_DECRYPT_FILE = @"OpenFile\Decrypt";
        public const string OPENFILE_PASSWORDANDOPTIONS_FILE = @"OpenFile\PasswordAndOptions";
        /// <summary>
        /// A separate key, so this dialog keeps its own last folder apart from the others.
        /// </summary>
        public const string OPENFILE_WRONGPASSWORD_FILE = @"OpenFile\WrongPassword";

        /// <summary>
        /// Name of the key file in the root of a security key drive.
        /// </summary>
        public const string PasswordFilename = "privprot.key";
    }
}
