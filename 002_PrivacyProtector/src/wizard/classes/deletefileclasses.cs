using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using PrivacyProtector.Interop.classes;
using PrivacyProtector.classes;

using Peru;

using Uri = Peru.Uri;
using PPSystem = Peru.System;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class FileSelectorData : StatusPageData
    {        
        /// <summary>
        /// The input list is the user's raw selection. The output lists are built from it by the
        /// Add*ToOutputList methods, and every output list must be cleared when the input changes.
        /// </summary>
        protected List<Uri> _InputfileList = new List<Uri>();                
        protected List<Uri> _OutputFileListOk = new List<Uri>();
        protected List<Uri> _OutputFileListOs = new List<Uri>();
        protected List<Uri> _OutputFileListKey = new List<Uri>();
        protected List<Uri> _OutputFileListEncrypted = new List<Uri>();
        protected List<Uri> _OutputFoldersOs = new List<Uri>();
        protected List<Uri> _OutputFoldersOk = new List<Uri>();
        
        private Uri _baseuri;
        private bool m_bCanSelectFolders = true;

        /// <summary>
        /// Running byte total of the files in the ok-list only; it is cleared together with the
        /// lists.
        /// </summary>
        private long m_FileOkSize = 0;

        private bool m_bWipeFilesChecked = false;
        private bool m_bRebootChecked = false;


        private Visibility m_WipeFilesBoxVisibility = Visibility.Collapsed;
        private Visibility m_RebootBoxVisibility = Visibility.Collapsed;
        

        /// <summary>
        /// Constructor
        /// </summary>
        public FileSelectorData(string sRegistryPrefix) : base(sRegistryPrefix)
        {
            m_bCanSelectFolders = true;

            m_bWipeFilesChecked = false;
            m_bRebootChecked = false;

            AllowCollectEncryptedFiles = false;
        }

        /// <summary>
        /// Sets the data to the initial values
        /// This is called after the constructor of this data has been called at start of the program
        /// or after the user has finished the wizard (to reset the values).
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();            

            // The default base is the root of the drive that holds the OS folder. The loop climbs
            // parent folders until it reaches a root.
            Uri osFolder = PPSystem.GetOSFolder();
            Uri basedrive = osFolder;
            while (basedrive.HasParentFolder && !basedrive.IsRootFolder)
            {
                basedrive = basedrive.ParentFolderURI;
            }
            _baseuri = PPApp.Instance.LoadUri(m_sRegistryPrefix + Globals.REG_FILESELECTOR_BASEURI, basedrive);
            // A stored base folder that no longer exists falls back to that OS drive root.
            if(!PPSystem.FolderExists(_baseuri))
            {
                _baseuri = basedrive;
            }

            AllowCollectEncryptedFiles = false;

            _InputfileList.Clear();
            CleanOutputFileLists();

            m_bWipeFilesChecked = false;
            m_bRebootChecked = false;
        }

        /// <summary>
        /// Loads the dialog settings for next time.
        /// </summary>
        public override void StoreDefaultValues()
        {
            base.StoreDefaultValues();

            PPApp.Instance.StoreUri(m_sRegistryPrefix + Globals.REG_FILESELECTOR_BASEURI, _baseuri);
        }

        /// <summary>
        /// Every time data changes, the lists of files and folders must be cleared, because they need to be rebuild with the new Inputfiles
        /// </summary>
        public override void CleanOutputFileLists()
        {
            _OutputFileListOk.Clear();
            _OutputFileListOs.Clear();
            _OutputFileListKey.Clear();
            _OutputFileListEncrypted.Clear();
            _OutputFoldersOs.Clear();
            _OutputFoldersOk.Clear();
            m_FileOkSize = 0;
        }

        public bool AllowCollectEncryptedFiles{ get; set; }
        

        public bool CheckOutputFilesAvailable()
        {
            return _OutputFileListOk.Count() > 0;
        }
        
        #region GeneratedProperties

        public Uri BaseUri
        {
            get
            {
                return _baseuri;
            }
            set
            {
                _baseuri = value;
                notifyPropertyChanged("BaseUri");
            }
        }


        /// <summary>
        /// The caller's list is kept as it is, not copied, and the output lists are emptied so they
        /// can be rebuilt.
        /// </summary>
        public virtual void SetInputFileList(List<Uri> inputFileList)
        {
            _InputfileList = inputFileList;
            CleanOutputFileLists();
            notifyPropertyChanged("InputFileList");
        }

        public List<Uri> GetInputFileList()
        {
            return _InputfileList;
        }



        /// <summary>
        /// Checks if the given folder uri is an OS folder.
        /// If so, the URI is only added to a list, such that it will be displayed in the front-end.
        /// If not, the URI is added to the ok-list
        /// </summary>
        /// <param name="folderuri"></param>
        /// <returns>Returns "true" if the added item is a normal item; "false" if it is an OS item that only should be displayed.</returns>
        public bool AddFolderToOutputList(Uri folderuri)
        {            
            bool bIsOsItem = PPApp.Instance.IsOsItem(folderuri);

            if (bIsOsItem)
            {
                _OutputFoldersOs.Add(folderuri);
            }
            else
            {
                _OutputFoldersOk.Add(folderuri);
            }
            return !bIsOsItem;
        }

        /// <summary>
        /// Checks if the given file is an OS file or a key file and add it to the respective list.
        /// </summary>
        /// <param name="fileuri"></param>        
        public void AddFileToOutputList(Uri fileuri)
        {
            bool bIsOsItem = PPApp.Instance.IsOsItem(fileuri);
            // Key files are detected by an exact, case-sensitive file name match. This test runs
            // before the OS check, so a key file inside an OS folder still goes to the key list.
            bool bIsKeyFile = fileuri.Filename.CompareTo(Globals.PasswordFilename) == 0;
            if (bIsKeyFile)
            {
                _OutputFileListKey.Add(fileuri);
            }
            else if (bIsOsItem)
            {
                _OutputFileListOs.Add(fileuri);
            }
            else
            {
                // Encrypted files go to their own list unless AllowCollectEncryptedFiles is set;
                // in that case they are treated as ordinary files and added to the ok-list.
                bool bEncrypted = PPApp.Instance.IsEncryptedFile(fileuri) && !AllowCollectEncryptedFiles;
                if (bEncrypted)
                {
                    _OutputFileListEncrypted.Add(fileuri);
                }
                else
                {
                    m_FileOkSize += PPSystem.GetFileSize(fileuri);
                    _OutputFileListOk.Add(fileuri);                    
                }
            }                
        }

        public long GetOutputFileListOkSize()
        {
            return m_FileOkSize;
        }

        public int GetOutputFileListOkCount()
        {
            return _OutputFileListOk.Count;
        }

        /// <summary>
        /// Returns a list of Ok-Files. The output list should not bei modified in any way.
        /// </summary>
        /// <returns></returns>
        public List<Uri> GetOutputFileListOk()
        {            
            return _OutputFileListOk;
        }

        /// <summary>
        /// Returns a list of Key-Files. The output list should not bei modified in any way.
        /// </summary>
        /// <returns></returns>
        public List<Uri> GetOutputFileListKeyFiles()
        {
            return _OutputFileListKey;
        }

        /// <summary>
        /// Transfer all key files to normal files that can be handled by the central encoding/decoding routines.
        /// </summary>
        public void TransferKeyFilesToNormalFiles()
        {
            foreach(Uri key in _OutputFileListKey)
            {
                m_FileOkSize += PPSystem.GetFileSize(key);
                _OutputFileListOk.Add(key);
            }
            _OutputFileListKey.Clear();
        }

        public int GetOutputFileListKeyFilesCount()
        {
            return _OutputFileListKey.Count;
        }

        /// <summary>
        /// Returns a list of System files. The output list should not bei modified in any way.
        /// </summary>
        /// <returns></returns>
        public List<Uri> GetOutputFileListOs()
        {
            return _OutputFileListOs;
        }

        public int GetOutputFolderListOkCount()
        {
            return _OutputFoldersOk.Count;
        }

        /// <summary>
        /// Returns a list of Ok-Folders. The output list should not bei modified in any way.
        /// </summary>
        /// <returns></returns>
        public List<Uri> GetOutputFolderListOk()
        {
            return _OutputFoldersOk;
        }

        public int GetOutputFolderListOsCount()
        {
            return _OutputFoldersOs.Count;
        }

        /// <summary>
        /// Returns a list of System folders. The output list should not bei modified in any way.
        /// </summary>
        /// <returns></returns>
        public List<Uri> GetOutputFolderListOs()
        {            
            return _OutputFoldersOs;
        }

        /// <summary>
        /// Returns the number of encrypted files.
        /// </summary>
        /// <returns></returns>
        public int GetOutputFileListEncryptedCount()
        {
            return _OutputFileListEncrypted.Count;
        }

        /// <summary>
        /// Returns a list of encrypted files. The output list should not bei modified in any way.
        /// </summary>
        /// <returns></returns>
        public List<Uri> GetOutputFileListEncrypted()
        {
            return _OutputFileListEncrypted;
        }
              
        public String NoFilesSelectedErrorText { get; set; }
        public String NoFilesSelectedErrorCaption { get; set; }

        public String FileSelectionPageDescription{ get; set; }
        public int FileSelectionPageNumber { get; set; }

        public bool CanSelectFolders                
        {
            get { return m_bCanSelectFolders; }
            set { m_bCanSelectFolders = value; }
        }

        public bool WipeFilesChecked
        {
            get { return m_bWipeFilesChecked; }
            set {
                m_bWipeFilesChecked = value;
                notifyPropertyChanged("WipeFilesChecked");
            }
        }

        public bool RebootChecked
        {
            get { return m_bRebootChecked; }
            set {
                m_bRebootChecked = value;
                notifyPropertyChanged("RebootChecked");
            }
        }

        /// <summary>
        /// The panel is collapsed only when neither option box is visible.
        /// </summary>
        public Visibility StatusPanelVisible
        {
            get
            {
                if (WipeFilesBoxVisibility != Visibility.Visible && RebootBoxVisibility != Visibility.Visible)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }


        public Visibility WipeFilesBoxVisibility
        {
            get { return m_WipeFilesBoxVisibility; }
            set { m_WipeFilesBoxVisibility = value;
                notifyPropertyChanged("WipeFilesBoxVisibility");
            }
        }

        public Visibility RebootBoxVisibility
        {
            get { return m_RebootBoxVisibility; }
            set
            {
                m_RebootBoxVisibility = value;
                notifyPropertyChanged("RebootBoxVisibility");
            }
        }
        #endregion
    }

    /// <summary>
    /// DeleteFileData manages the data that is used by the delete wizard
    /// </summary>
    [DesignerCategory("Code")]
    public class DeleteFileData : FileSelectorData
    {
        private bool _hasDeleteStageFinished;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeleteFileData(string sRegistryPrefix)  : base(sRegistryPrefix)
        {
            // The base constructor already received this prefix; it is set again here.
            m_sRegistryPrefix = sRegistryPrefix;
            _hasDeleteStageFinished = false;
        }

        public bool HasDeleteStageFinished
        {
            get
            {
                return _hasDeleteStageFinished;
            }
            set
            {
                _hasDeleteStageFinished = value;
            }
        }

        /// <summary>
        /// Sets the data to the initial values
        /// This is called after the constructor of this data has been called at start of the program
        /// or after the user has finished the wizard (to reset the values).
        /// </summary>
        public override void InitDefaultValues()
        {
            base.InitDefaultValues();                        

            // Wiping and reboot deferral both default to on when nothing is stored.
            WipeFilesChecked = PPApp.Instance.LoadBool(m_sRegistryPrefix + Globals.REG_DELETEFILE_WIPE, true);
            RebootChecked = PPApp.Instance.LoadBool(m_sRegistryPrefix + Globals.REG_DELETEFILE_DEFERTOREBOOT, true);            
        }

        /// <summary>
        /// Loads the dialog settings for next time.
        /// </summary>
        public override void StoreDefaultValues()
        {
            base.StoreDefaultValues();

            PPApp.Instance.StoreBool(m_sRegistryPrefix + Globals.REG_DELETEFILE_WIPE, WipeFilesChecked);
            PPApp.Instance.StoreBool(m_sRegistryPrefix + Globals.REG_DELETEFILE_DEFERTOREBOOT, RebootChecked);
        }
    }

}
