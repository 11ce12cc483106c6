// Stand-in for the maker's WPF toolkit (Common): its tree of the local folders.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Common.FilesystemTreeview
{
    /// <summary>
    /// A tree of the local drives and their folders. Every item is a TreeViewItem whose Tag is
    /// the folder's native path; its subfolders are read when it is first expanded.
    /// </summary>
    public class FilesystemTreeview : TreeView
    {
        private const string PLACEHOLDER = "...";

        public FilesystemTreeview()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                    Items.Add(createItem(drive.RootDirectory.FullName, drive.Name));
            }
        }

        /// <summary>The native path of the selected folder, null when none is selected.</summary>
        public string SelectedPath
        {
            get
            {
                var item = SelectedItem as TreeViewItem;
                return item == null ? null : (string)item.Tag;
            }
        }

        /// <summary>Expands the tree down to the folder and selects it, as far as the folder exists.</summary>
        public void SelectPath(string sNativePath)
        {
            if (string.IsNullOrEmpty(sNativePath))
                return;
            string sPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(sNativePath));
            ItemCollection items = Items;
            TreeViewItem found = null;
            bool bDeeper = true;
            while (bDeeper)
            {
                bDeeper = false;
                foreach (object o in items)
                {
                    var item = o as TreeViewItem;
                    string sFolder = item == null ? null : Path.TrimEndingDirectorySeparator((string)item.Tag);
                    if (sFolder == null)
                        continue;
                    if (sPath.Equals(sFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        found = item;
                        break;
                    }
                    string sPrefix = sFolder.EndsWith(Path.DirectorySeparatorChar) ? sFolder : sFolder + Path.DirectorySeparatorChar;
                    if (sPath.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        found = item;
                        loadChildren(item);
                        item.IsExpanded = true;
                        items = item.Items;
                        bDeeper = true;
                        break;
                    }
                }
            }
            if (found != null)
            {
                found.IsSelected = true;
                found.BringIntoView();
            }
        }

        private TreeViewItem createItem(string sPath, string sName)
        {
            var item = new TreeViewItem { Header = sName, Tag = sPath };
            // The placeholder gives the item its expander until the subfolders are read.
            item.Items.Add(PLACEHOLDER);
            item.Expanded += (sender, e) => loadChildren(item);
            return item;
        }

        private void loadChildren(TreeViewItem item)
        {
            if (item.Items.Count != 1 || !PLACEHOLDER.Equals(item.Items[0]))
                return;
            item.Items.Clear();
            try
            {
                var folder = new DirectoryInfo((string)item.Tag);
                foreach (DirectoryInfo sub in folder.EnumerateDirectories())
                {
                    if ((sub.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                        item.Items.Add(createItem(sub.FullName, sub.Name));
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Security.SecurityException)
            {
                // An unreadable folder simply shows no subfolders.
            }
        }
    }
}
