using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.classes.utils;

namespace PrivacyProtector.wizard.controls
{
    /// <summary>
    /// An entry of the file list: a file or a folder of the current folder.
    /// </summary>
    public class FileListboxItem
    {
        public FileListboxItem(Peru.Uri itemUri, bool bIsFolder)
        {
            uri = itemUri;
            IsFolder = bIsFolder;
            UpdateSize();
        }

        public Peru.Uri uri { get; private set; }

        public bool IsFolder { get; private set; }

        public string Name
        {
            get { return uri.Filename; }
        }

        /// <summary>
        /// The bytes of a file; 0 for a folder.
        /// </summary>
        public long Size { get; private set; }

        public string NameAndSize
        {
            get
            {
                if (IsFolder)
                    return Name;

                string sValue = "";
                string sUnit = "";
                common.bytesToDisplayData(Size, ref sValue, ref sUnit);
                return Name + "  (" + sValue + sUnit + ")";
            }
        }

        public void UpdateSize()
        {
            Size = IsFolder ? 0 : Math.Max(Peru.System.GetFileSize(uri), 0);
        }
    }

    /// <summary>
    /// The contents of one folder in a ListBox, folders first and then by name. A folder is
    /// loaded in portions at background priority, so a large one does not block the window.
    /// When folders cannot be selected they are still listed (a double click opens them) but do
    /// not count as selected.
    /// </summary>
    public class FileListBox : IFileListBox
    {
        public const int VisualModeNames = 0;
        public const int VisualModeNamesAndSizes = 1;

        private const int LOAD_PORTION = 200;

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private ListBox m_ListBox;
        private bool m_bCanSelectFolders;
        private ObservableCollection<FileListboxItem> m_aItems = new ObservableCollection<FileListboxItem>();

        private Peru.FileObjectCursor m_Cursor;
        private int m_nLoadId;
        private Peru.Uri m_FileToSelect;

        private int m_nBatchDepth;
        private bool m_bChangedInBatch;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public FileListBox(ListBox listBox, bool bCanSelectFolders)
        {
            m_ListBox = listBox;
            m_bCanSelectFolders = bCanSelectFolders;

            m_ListBox.SelectionMode = SelectionMode.Extended;
            m_ListBox.ItemsSource = m_aItems;
            ICollectionView view = CollectionViewSource.GetDefaultView(m_aItems);
            view.SortDescriptions.Add(new SortDescription("IsFolder", ListSortDirection.Descending));
            view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            ChangeVisualMode(VisualModeNames);

            m_aItems.CollectionChanged += Items_CollectionChanged;
        }

        public FileListboxItem SelectedItem
        {
            get { return m_ListBox.SelectedItem as FileListboxItem; }
            set { m_ListBox.SelectedItem = value; }
        }

        /// <summary>
        /// Indexes count in the order shown; -1 when the file is not listed.
        /// </summary>
        public int GetItemIndex(Peru.Uri file)
        {
            for (int i = 0; i < m_ListBox.Items.Count; i++)
            {
                if (((FileListboxItem)m_ListBox.Items[i]).uri.Equals(file))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Makes exactly the listed files the selection.
        /// </summary>
        public void SelectItems(List<Peru.Uri> items)
        {
            m_ListBox.UnselectAll();
            foreach (Peru.Uri file in items)
            {
                int nIndex = GetItemIndex(file);
                if (nIndex >= 0)
                    m_ListBox.SelectedItems.Add(m_ListBox.Items[nIndex]);
            }
        }

        /// <summary>
        /// Makes the item the only selected one.
        /// </summary>
        public void SelectItem(int nIndex, bool bEnsureItemVisible)
        {
            if (nIndex < 0 || nIndex >= m_ListBox.Items.Count)
                return;

            m_ListBox.SelectedIndex = nIndex;
            if (bEnsureItemVisible)
                m_ListBox.ScrollIntoView(m_ListBox.Items[nIndex]);
        }

        public int GetItemCount()
        {
            return m_ListBox.Items.Count;
        }

        public int GetSelectedCount()
        {
            return GetSelectedItemUris().Count;
        }

        /// <summary>
        /// The index of the current (first selected) item, -1 when there is none.
        /// </summary>
        public int GetActualItemIndex()
        {
            return m_ListBox.SelectedIndex;
        }

        /// <summary>
        /// Lists the folder and selects the file when it is there. False when the folder does not
        /// exist or cannot be read.
        /// </summary>
        public bool SetCurrentFolderUri(Peru.Uri folder, Peru.Uri file)
        {
            BreakLoading();
            m_aItems.Clear();

            if (!Peru.System.FolderExists(folder))
                return false;

            m_Cursor = Peru.FileSystemManager.CreateVirtualFolderContentsCursor(folder);
            m_FileToSelect = file;
            return LoadNextPortion(m_nLoadId);
        }

        public int GetFirstUnselectedItemId()
        {
            return FindUnselectedItem(0, 1);
        }

        /// <summary>
        /// The first unselected item after the current one, else the nearest before it; -1 when
        /// all are selected.
        /// </summary>
        public int GetBestFitUnselectedItemId()
        {
            int nCurrent = Math.Max(GetActualItemIndex(), 0);
            int nIndex = FindUnselectedItem(nCurrent, 1);
            return nIndex >= 0 ? nIndex : FindUnselectedItem(nCurrent - 1, -1);
        }

        /// <summary>
        /// The first unselected item from nStart on in the direction nStep; -1 when there is none.
        /// </summary>
        private int FindUnselectedItem(int nStart, int nStep)
        {
            for (int i = nStart; i >= 0 && i < m_ListBox.Items.Count; i += nStep)
            {
                if (!m_ListBox.SelectedItems.Contains(m_ListBox.Items[i]))
                    return i;
            }
            return -1;
        }

        public List<Peru.Uri> GetSelectedItemUris()
        {
            List<Peru.Uri> aUris = new List<Peru.Uri>();
            foreach (FileListboxItem item in m_ListBox.SelectedItems)
            {
                if (m_bCanSelectFolders || !item.IsFolder)
                    aUris.Add(item.uri);
            }
            return aUris;
        }

        /// <summary>
        /// VisualModeNames or VisualModeNamesAndSizes.
        /// </summary>
        public void ChangeVisualMode(int nMode)
        {
            m_ListBox.DisplayMemberPath = nMode == VisualModeNamesAndSizes ? "NameAndSize" : "Name";
        }

        /// <summary>
        /// Reads the file sizes again, e.g. after the files were changed.
        /// </summary>
        public void HandleUpdateItemSizes()
        {
            foreach (FileListboxItem item in m_aItems)
            {
                item.UpdateSize();
            }
            m_ListBox.Items.Refresh();
        }

        public void PrepareBatchProcessing()
        {
            m_nBatchDepth++;
        }

        /// <summary>
        /// Changes made since the outermost PrepareBatchProcessing are reported once, as a reset.
        /// </summary>
        public void FinalizeBatchProcessing()
        {
            if (m_nBatchDepth == 0)
                return;

            m_nBatchDepth--;
            if (m_nBatchDepth == 0 && m_bChangedInBatch)
            {
                m_bChangedInBatch = false;
                if (CollectionChanged != null)
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void SelectAllItems()
        {
            m_ListBox.SelectAll();
        }

        public void UnSelectAllItems()
        {
            m_ListBox.UnselectAll();
        }

        /// <summary>
        /// What is listed so far stays listed.
        /// </summary>
        public void BreakLoading()
        {
            m_nLoadId++;
            if (m_Cursor != null)
            {
                m_Cursor.Dispose();
                m_Cursor = null;
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_nBatchDepth > 0)
                m_bChangedInBatch = true;
            else if (CollectionChanged != null)
                CollectionChanged(this, e);
        }

        /// <summary>
        /// Lists the next entries of the folder and queues itself for the rest; nLoadId stops a
        /// queued call once the loading was broken off or another folder was started.
        /// </summary>
        private bool LoadNextPortion(int nLoadId)
        {
            if (nLoadId != m_nLoadId || m_Cursor == null)
                return false;

            bool bMore = false;
            PrepareBatchProcessing();
            try
            {
                for (int n = 0; n < LOAD_PORTION && (bMore = m_Cursor.Next()); )
                {
                    if (m_Cursor.IsHidden())
                        continue;

                    FileListboxItem item = new FileListboxItem(m_Cursor.GetURI(), !m_Cursor.IsFile());
                    m_aItems.Add(item);
                    n++;
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
                BreakLoading();
                return false;
            }
            finally
            {
                FinalizeBatchProcessing();
            }

            if (m_FileToSelect != null)
            {
                int nSelect = GetItemIndex(m_FileToSelect);
                if (nSelect >= 0)
                {
                    m_FileToSelect = null;
                    SelectItem(nSelect, true);
                }
            }

            if (bMore)
                m_ListBox.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate { LoadNextPortion(nLoadId); }));
            else
                BreakLoading();
            return true;
        }
    }
}
