/*
 * Holds the decryption wizard's state for data binding: the source file to decrypt, and a password
 * given as typed text, as a file location or as a drive location. Each location is stored as a Uri
 * and exposed both as a Uri and as a native path string. Every setter raises property-changed
 * notices for each view of the value it touches. Three flags pick the password kind; the IsXType
 * setters and PasswordType keep them consistent, and ResultPassword reads them to return the
 * single value the decryption should use.
 */
using System;
using System.ComponentModel;

using Ash_Lang2.Interop;

using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using PrivacyProtector.Interop.classes;
using PrivacyProtector.classes;

using Peru;

using Uri = Peru.Uri;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// DecryptionData manages the data that is used by the decryption wizard
    /// </summary>
    [DesignerCategory("Code")]
    public class DecryptionData : StatusPageData
    {
        /// <summary>
        /// Source file to decrypt; SourceFileUri and SourceFileString both read and write this one
        /// field.
        /// </summary>
        private Uri _sourceFile;
        private String _sPassword = "";
        private Uri _passwordFileUri;
        private Uri _passwordDriveUri;
        /// <summary>
        /// Mode flags; after any of the type setters or InitDefaultValues runs, at most one of them
        /// is true.
        /// </summary>
        private bool m_bPassWordIsString;
        private bool m_bPassWordIsFile = false;
        private bool m_bPassWordIsDrive = false;
        private bool m_bIsPasswordVisible = false;


        /// <summary>
        /// Constructor
        /// </summary>
        public DecryptionData(string sRegistryPrefix) : base(sRegistryPrefix)
        {
        }

        /// <summary>
        /// Returns true without inspecting any field, so a caller gating on it always proceeds.
        /// </summary>
        public bool Check()
        {
            return true;
        }



        /// <summary>
        /// Sets the data to the initial values
        /// This is called after the constructor of this data has been called at start of the program
        /// or after the user has finished the wizard (to reset the values).
        /// </summary>
        public override void InitDefaultValues()
        {
            // Base values are reset first, so this class's own defaults are applied after them.
            base.InitDefaultValues();

            m_bIsPasswordVisible = false;
                        
            _sPassword = "";

            // Typed text becomes the active mode again; the source and password Uri fields are not
            // cleared here and keep their last values.
            m_bPassWordIsString = true;
            m_bPassWordIsFile = false;
            m_bPassWordIsDrive = false;

        }

        /// <summary>
        /// Loads the dialog settings for next time.
        /// </summary>
        public override void StoreDefaultValues()
        {
            // Only the base settings are persisted; no password, mode or source path is stored.
            base.StoreDefaultValues();
        }

        #region GeneratedProperties

        public String SourceFileString
        {
            get
            {
                // Converts on every read, so the string always reflects the current Uri.
                return Peru.Pathes.UriToNativePath(_sourceFile);
            }
            set
            {                
                // Both names are raised because the Uri and string views share _sourceFile; a
                // binding to either one stays current.
                _sourceFile = Pathes.NativePathToUri(value);                
                notifyPropertyChanged("SourceFileUri");
                notifyPropertyChanged("SourceFileString");
            }
        }

        public Uri SourceFileUri
        {
            get
            {
                return _sourceFile;
            }
            set
            {
                _sourceFile = value;
                notifyPropertyChanged("SourceFileUri");
                notifyPropertyChanged("SourceFileString");
            }
        }

        public string ResultPassword
        {
            get
            {
                // String mode is checked first, then file mode; if neither flag is set the drive
                // path is returned, even when the drive flag is also false, as after
                // PasswordIsStringType is set to false.
                if (m_bPassWordIsString)
                {
                    return PasswordString;
                }
                else if (m_bPassWordIsFile)
                {
                    return PasswordFileString;
                }
                else //PasswordIsDriveType
                {
                    return PasswordDriveString;
                }
                
            }

        }
        public String PasswordString
        {
            get
            {
                return _sPassword;
            }
            set
            {
                _sPassword = value;                
                notifyPropertyChanged("PasswordString");
            }
        }

        public Uri PasswordFileUri
        {
            get
            {
                return _passwordFileUri;
            }
            set
            {
                _passwordFileUri = value;
                notifyPropertyChanged("PasswordFileString");
            }
        }

        public String PasswordFileString
        {
            get
            {
                // A null result from the conversion becomes an empty string, so bindings always
                // receive text.
                String sFilepath = Pathes.UriToNativePath(_passwordFileUri);
                if (sFilepath == null)
                    sFilepath = "";

                return sFilepath;
            }
            set
            {
                // Only the string name is raised; a binding to PasswordFileUri is not notified of
                // this change.
                _passwordFileUri = Pathes.NativePathToUri(value);
                notifyPropertyChanged("PasswordFileString");
            }
        }

        public Uri PasswordDriveUri
        {
            get
            {
                return _passwordDriveUri;
            }
            set
            {
                _passwordDriveUri = value;
                notifyPropertyChanged("PasswordDriveString");
            }
        }

        public String PasswordDriveString
        {
            get
            {
                // Same null-to-empty rule as for the password file path.
                String sFilepath = Pathes.UriToNativePath(_passwordDriveUri);
                if (sFilepath == null)
                    sFilepath = "";

                return sFilepath;
            }
            set
            {
                _passwordDriveUri = Pathes.NativePathToUri(value);
                notifyPropertyChanged("PasswordDriveString");
            }
        }



  

        public bool PasswordIsDriveType
        {
            get
            {
                return m_bPassWordIsDrive;
            }
            set
            {
                m_bPassWordIsDrive = value;
                // Choosing drive clears and notifies the other two modes; setting false clears
                // only this flag, so all three can end up false, which PasswordType then reports
                // as ptString.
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

        public bool PasswordIsFileType
        {
            get
            {
                return m_bPassWordIsFile;
            }
            set
            {
                m_bPassWordIsFile = value;
                // Same exclusion rule as in PasswordIsDriveType, with file as the mode that is
                // kept.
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

        public bool PasswordIsStringType
        {
            get
            {
                return m_bPassWordIsString;
            }
            set
            {
                m_bPassWordIsString = value;
                // Same exclusion rule as in PasswordIsDriveType, with typed text as the mode that
                // is kept.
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
                // ptString is the fallback, so it is also returned when no flag is set; file is
                // checked before drive.
                PPEncoderObject.PassType eType = PPEncoderObject.PassType.ptString;
                if (m_bPassWordIsFile)
                    eType = PPEncoderObject.PassType.ptUri;
                else if (m_bPassWordIsDrive)
                    eType = PPEncoderObject.PassType.ptDrive;
                return eType;
            }
            set
            {
                PPEncoderObject.PassType eType = value;
                // Each flag is set from its own comparison, so the matching flag becomes true and
                // the others false; all four names are raised because any of these views may have
                // changed.
                m_bPassWordIsString = eType == PPEncoderObject.PassType.ptString;
                m_bPassWordIsFile = eType == PPEncoderObject.PassType.ptUri;
                m_bPassWordIsDrive = eType == PPEncoderObject.PassType.ptDrive;
                notifyPropertyChanged("PasswordType");
                notifyPropertyChanged("PasswordIsStringType");
                notifyPropertyChanged("PasswordIsFileType");
                notifyPropertyChanged("PasswordIsDriveType");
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
        /// Auto-properties that raise no change notice, so a binding sees only the value present
        /// when it reads.
        /// </summary>
        public String FileSelectionPageDescription{ get; set; }
        public int FileSelectionPageNumber { get; set; }

        public String PasswordPageDescription { get; set; }
        public int PasswordPageNumber { get; set; }

        public String DecryptOptionsPageDescription { get; set; }
        public int DecryptOptionsPageNumber { get; set; }

        #endregion
    }
}
