using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Common.FilesystemTreeview;
using Peru;

namespace PrivacyProtector.wizard.controls
{
    public interface ITreeviewEventListener
    {
        void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx);
        void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx);
    }

    public interface IFolderTreeControl
    {
        void SelectFirstFolder();
        void SelectFolder(Peru.Uri folder);
        /// <summary>
        /// Null when no folder is selected.
        /// </summary>
        Peru.Uri GetSelectedFolder();
    }

    /// <summary>
    /// A folder of the tree as the listener gets it.
    /// </summary>
    public class TreeViewItemEx
    {
        public TreeViewItemEx(Peru.Uri folder)
        {
            uri = folder;
        }

        public Peru.Uri uri { get; private set; }
    }

    /// <summary>
    /// Drives the folder tree of a file selector page and tells the listener which folder was
    /// selected or clicked.
    /// </summary>
    public class FolderTreeControl : IFolderTreeControl
    {
        private FilesystemTreeview m_Tree;
        private ITreeviewEventListener m_Listener;

        public FolderTreeControl(FilesystemTreeview tree, ITreeviewEventListener listener)
        {
            m_Tree = tree;
            m_Listener = listener;
            m_Tree.SelectedItemChanged += Tree_SelectedItemChanged;
            m_Tree.MouseLeftButtonUp += Tree_MouseLeftButtonUp;
        }

        public void SelectFirstFolder()
        {
            if (m_Tree.Items.Count > 0)
            {
                TreeViewItem first = m_Tree.Items[0] as TreeViewItem;
                if (first != null)
                    first.IsSelected = true;
            }
        }

        /// <summary>
        /// Anything but an existing folder (null, a file) leaves the selection as it is.
        /// </summary>
        public void SelectFolder(Peru.Uri folder)
        {
            if (folder != null && Peru.System.FolderExists(folder))
                m_Tree.SelectPath(Pathes.UriToNativePath(folder));
        }

        public Peru.Uri GetSelectedFolder()
        {
            return Pathes.NativePathToUri(m_Tree.SelectedPath);
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Peru.Uri folder = GetSelectedFolder();
            if (folder != null)
                m_Listener.onTreeViewItemSelected(new TreeViewItemEx(folder));
        }

        private void Tree_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked folder is the tree item that holds the element under the mouse.
            TreeViewItem item = utils.FindAnchestor<TreeViewItem>(e.OriginalSource as DependencyObject);
            if (item != null && item.Tag is string)
                m_Listener.onTreeViewItemClicked(new TreeViewItemEx(Pathes.NativePathToUri((string)item.Tag)));
        }
    }
}
