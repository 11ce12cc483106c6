using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Ash_Lang2.Interop;
using PrivacyProtector.classes;
using PrivacyProtector.classes.utils;

namespace PrivacyProtector.wizard.controls
{
    /// <summary>
    /// Shows UsbManager's removable drives in a ListView: one ListViewItem per drive, its Tag the
    /// drive letter. While the list is loaded it follows the manager's changes.
    /// </summary>
    public class UsbDriveListView
    {
        private ListView m_ListView;
        private UsbManager m_UsbManager;

        public UsbDriveListView(ListView listView, UsbManager usbManager)
        {
            m_ListView = listView;
            m_UsbManager = usbManager;
            ListViewItems = new ObservableCollection<ListViewItem>();
            m_ListView.ItemsSource = ListViewItems;

            // Subscribed only while shown, so the long-lived manager does not keep the page alive.
            m_ListView.Loaded += (sender, e) => { m_UsbManager.UsbStateChanged += UsbManager_UsbStateChanged; };
            m_ListView.Unloaded += (sender, e) => { m_UsbManager.UsbStateChanged -= UsbManager_UsbStateChanged; };
        }

        public ObservableCollection<ListViewItem> ListViewItems { get; private set; }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        public string SelectedItemDriveLetter
        {
            get
            {
                ListViewItem item = m_ListView.SelectedItem as ListViewItem;
                return item != null ? item.Tag as string : null;
            }
        }

        /// <summary>
        /// Fills the list again from the manager; the selected drive stays selected while it is
        /// there.
        /// </summary>
        public void UpdateDrives()
        {
            string sSelected = SelectedItemDriveLetter;
            ListViewItems.Clear();

            foreach (UsbDriveItem drive in m_UsbManager.GetDrives())
            {
                string sValue = "";
                string sUnit = "";
                common.bytesToDisplayData(drive.FreeSpace, ref sValue, ref sUnit);

                string sText = Lang._("PrivacyProtector.UsbDriveListView.Drive", "%DRIVELETTER% %LABEL% - %FREE% free")
                    .Replace("%DRIVELETTER%", drive.DriveLetter)
                    .Replace("%LABEL%", drive.VolumeLabel)
                    .Replace("%FREE%", sValue + sUnit);
                if (drive.State != UsbDriveItem.PasswordState.pw_NoPassword)
                    sText += " - " + Lang._("PrivacyProtector.UsbDriveListView.HasSecurityKey", "contains a security key");

                ListViewItem item = new ListViewItem();
                item.Content = sText;
                item.Tag = drive.DriveLetter;
                ListViewItems.Add(item);

                if (drive.DriveLetter == sSelected)
                    m_ListView.SelectedItem = item;
            }
        }

        private void UsbManager_UsbStateChanged()
        {
            // The manager raises its events on a timer thread.
            m_ListView.Dispatcher.BeginInvoke(new Action(UpdateDrives));
        }
    }
}
