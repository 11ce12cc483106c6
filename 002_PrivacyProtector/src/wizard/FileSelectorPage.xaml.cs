/*
 * Wizard page that lets the user pick files from a folder tree and a file list, then stores the
 * choice in the shared FileSelectorData. The constructor wraps the XAML tree view in a
 * FolderTreeControl with this page as listener, and wraps the list box in a FileListBox. Selecting
 * a tree item loads that folder into the list, and double-clicking a list item selects its folder
 * in the tree. When the page is entered going forward, a one-shot timer restores the stored
 * BaseUri. On leaving, the selected item URIs and the tree's current folder are written back and
 * saved as defaults.
 */
using Common.FilesystemTreeview;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Peru;
using Peru.FileSystems;

using PrivacyProtector.wizard.classes;
using PrivacyProtector.wizard.controls;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Common;

using Uri = Peru.Uri;

namespace PrivacyProtector.wizard
{
    /// <summary>
    /// Interaction logic for FileSelectorPage.xaml
    /// </summary>
    public partial class FileSelectorPage : UserControl, ITreeviewEventListener, IWizardPage
    {
        ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        IFolderTreeControl m_FolderTreeControl;
        IFileListBox       m_fileListBox; 

        FileSelectorData m_data;

        //
        // constructor
        //

        public FileSelectorPage(FileSelectorData data)
        {
            m_data = data;

            //Load Xaml
            InitializeComponent();

            //Bind Data
            this.DataContext = data;

            // Passing this page as the listener makes tree selections arrive in
            // onTreeViewItemSelected.
            m_FolderTreeControl = new FolderTreeControl(FileSystemTreeview, this);

            // CanSelectFolders is a bool passed by value, so a later change to the data's flag
            // does not reach this list wrapper.
            m_fileListBox = new FileListBox(FilesListBox, m_data.CanSelectFolders);
        }

        ~FileSelectorPage()
        {
        }

        private void selectFirstFolder()
        {
            log.Info("Fileselectorpage - first folder selected");
            m_FolderTreeControl.SelectFirstFolder();
        }

        public void selectFolder(Uri uri)
        {
            log.Info("Fileselectorpage - folder selected: " + Pathes.UriToNativePath(uri));
            m_FolderTreeControl.SelectFolder(uri);
        }

        // TreeViewEventlistener implementation
        public void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx) { }
        public void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx)
        {
            // Each tree selection replaces the list's current folder with the item's uri; the
            // second argument is passed as null.
            m_fileListBox.SetCurrentFolderUri(treeviewItemEx.uri, null);
        }


        private void FilesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FileListboxItem item = m_fileListBox.SelectedItem;
            // Without a selected list item there is no uri to navigate to.
            if (item == null)
            {
                return;
            }

            // Double-clicking a list entry moves the tree selection to that entry's uri.
            m_FolderTreeControl.SelectFolder(item.uri);
        }


        #region IWizardPage Members

        /// <summary>
        /// A null uri or a null scheme yields false. The comparison is case-sensitive, so "ShellId"
        /// does not match "shellid".
        /// </summary>
        private static bool uriHasScheme(Uri uri, string scheme)
        {
            //if Uri is empty then result is false
            if (uri == null)
            {
                return false;
            }

            string urischeme = uri.Scheme;

            if (urischeme == null)
            {
                return false;
            }

            return urischeme.CompareTo(scheme) == 0;
        }

        private Uri GetConvertSelectedFolderTreeUri()
        {
            // Tree folders can carry a "shellid" scheme; only those are converted to a file URI
            // before being stored as BaseUri.
            Uri uriSelectedFolder = m_FolderTreeControl.GetSelectedFolder();

            try
            {
                if (uriHasScheme(uriSelectedFolder, "shellid"))
                {
                    // The Win32 file system object is disposed as soon as the conversion returns.
                    using (FileSystemWin32 FSManager = new FileSystemWin32())
                    {
                        return FSManager.ToFileUri(uriSelectedFolder);
                    }
                }
                else
                {
                    return uriSelectedFolder;
                }
            }
            catch (Exception e)
            {
                // A failed conversion is logged, and the unconverted tree uri is returned, so the
                // failure does not stop the page from being left.
                log.Exception(e);
            }

            return uriSelectedFolder;
        }


        public bool CanLeavePage(bool nextPage)
        {
            //always allow to leave to previous page
            if(!nextPage)
            {                
                // Going back needs no selection. Even an empty selection is stored, so the choices
                // made so far are kept for the next visit.
                m_data.SetInputFileList(m_fileListBox.GetSelectedItemUris());
                m_data.BaseUri = GetConvertSelectedFolderTreeUri();
                m_data.StoreDefaultValues();
                return true;
            }

            //To leave on NextPage - the user must be selected at least one item
            if (m_fileListBox.GetSelectedCount() < 1)
            {
                // Going forward requires at least one selected item. Otherwise a message box is
                // shown, and returning false keeps the wizard on this page.
                MainWindow.Instance.ShowMessage
                (
                  m_data.NoFilesSelectedErrorText, 
                  m_data.NoFilesSelectedErrorCaption, 
                  MessageBoxButton.OK, 
                  MessageBoxImage.Hand
                );
                return false; // DO not leave!
            }

            log.Info("Fileselectorpage can leave - selected itemcount: " + m_fileListBox.GetSelectedCount().ToString());
            // The same storage steps as the backward path, reached only after the count check has
            // passed.
            m_data.SetInputFileList(m_fileListBox.GetSelectedItemUris());
            m_data.BaseUri = GetConvertSelectedFolderTreeUri();
            m_data.StoreDefaultValues();
            return true;
        }



        public string HelpTopic
        {
            get { return PrivacyProtector.classes.Globals.HelpIDFileSelectionPage; }
        }

        public IWizardPage Next { get; set; }



        public void OnEnter(bool nextPage)
        {
            stepControl.setStep(
                m_data.FileSelectionPageNumber,
                m_data.TotalPageNumbers
            );
            stepControl.StepDescription = m_data.FileSelectionPageDescription;

            // The stored folder is restored only when the page is entered via Next; returning via
            // Back leaves the tree as it was.
            if(nextPage)
            {
                // The DispatcherTimer ticks on the UI thread one second after the page is entered.
                // The handler stops the timer first, so it runs only once.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1000);
                // The first folder is selected before BaseUri, so BaseUri is the last selection
                // made.
                timer.Tick += (sender, args) => { timer.Stop(); selectFirstFolder(); selectFolder(m_data.BaseUri); };
                timer.Start();
            }
        }
        public void OnEntered(bool nextPage)
        {
        }
        public void OnLeave(bool nextPage)
        {
        }

        public IWizardPage Prev { get; set; }


        public string MainTitleCaption { get; set; }
        public string SubTitleCaption { get; set; }


        #endregion
    }
}
