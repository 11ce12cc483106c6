/*
 * StatusPageData keeps the registry prefix and destination folder for the status pages. It loads
 * that folder from the key prefix plus REG_DECRYPT_DESTURI, falling back to the user's Downloads
 * folder, and stores it back under the same key. The folder is exposed both as a URI and as a
 * native path sharing one field, and either setter raises notifications for both names so bindings
 * to either form refresh. Constants holds the progress delegate and its states.
 */
using System;
using System.ComponentModel;
using PrivacyProtector.Interop.classes;

using Common.Logging;
using Common.Logging.Classes;


namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class StatusPageData : WizardBaseData
    {

        


        /// <summary>
        /// Prepended to the registry key name, so wizards created with different prefixes keep
        /// separate destination folders.
        /// </summary>
        protected string m_sRegistryPrefix;
        


        protected Peru.Uri m_DestinationFolderUri;

        

        public StatusPageData(string sRegistryPrefix)
        {
            m_sRegistryPrefix = sRegistryPrefix;
        }




        /// <summary>
        /// The destination field holds its default null until this runs, so it should be called
        /// before either destination property is read.
        /// </summary>
        public virtual void InitDefaultValues() 
        {
            m_DestinationFolderUri = PrivacyProtector.Interop.classes.PPApp.Instance.LoadUri(m_sRegistryPrefix + PrivacyProtector.classes.Globals.REG_DECRYPT_DESTURI, Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.ufft_Downloads));
        }

        /// <summary>
        /// Writes whatever the field holds at that moment under the same key that InitDefaultValues
        /// reads.
        /// </summary>
        public virtual void StoreDefaultValues()
        {
            PrivacyProtector.Interop.classes.PPApp.Instance.StoreUri(m_sRegistryPrefix + PrivacyProtector.classes.Globals.REG_DECRYPT_DESTURI, m_DestinationFolderUri);
        }



        public string DestinationFolderString
        {
            get
            {
                return Peru.Pathes.UriToNativePath(m_DestinationFolderUri);
            }
            set
            {
                // The string is converted to a URI before storing, so the getter returns the path
                // converted back from that URI rather than the exact text assigned.
                m_DestinationFolderUri = Peru.Pathes.NativePathToUri(value);
                notifyPropertyChanged("DestinationFolderUri");
                notifyPropertyChanged("DestinationFolderString");
            }
        }

        public Peru.Uri DestinationFolderUri
        {
            get
            {
                return m_DestinationFolderUri;
            }
            set
            {
                m_DestinationFolderUri = value;
                notifyPropertyChanged("DestinationFolderUri");
                notifyPropertyChanged("DestinationFolderString");
            }
        }


        public string FinishedSuccessMessage { get; set; }
        public string FinishedSuccessCaption { get; set; }
        public string CryptStatusPageDescription { get; set; }
        public int CryptStatusPageNumber { get; set; }

        
        
    }

    public class Constants
    {
        public delegate void OnProgressHandler(Common.Wizard.Interfaces.IWizard wizard, IAbortableWizardPage sender, ProgressState state);

        public enum ProgressState
        {
            None,       // no state
            Start,      // task just started
            End         // task ended
        }
    }
}
