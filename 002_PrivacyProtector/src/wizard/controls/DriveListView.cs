/*
 * Keeps the ListView in step with the disc library's drives and mirrors the selection into the
 * data. UpdateDrives rebuilds the whole list. UpdateDrive applies one library change on the UI
 * thread by removing, adding or redrawing a single item. Whenever a chosen drive is gone,
 * selection falls back to the first drive that driveOkCheck accepts. FindListViewItem casts every
 * Tag to DriveItem, so items must come from CreateListViewItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Adav2.Interop;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.classes.utils;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.controls
{
    /// <summary>
    /// Fills the drive selection page's ListView with the recorders of the disc library: one
    /// ListViewItem per drive (Tag = its DriveItem) with its disc state and a button that raises
    /// the page's "OpenTrayCommand" with the drive path. The selected drive is the data's
    /// SelectedDestinationDrive.
    /// </summary>
    public class DriveListView
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private ListView m_ListView;
        private EncryptionBurnDiscData m_data;

        public DriveListView(ListView listView, EncryptionBurnDiscData data)
        {
            m_ListView = listView;
            m_data = data;
            m_ListView.SelectionChanged += ListView_SelectionChanged;
        }

        public bool IsEmpty
        {
            get { return m_ListView.Items.Count == 0; }
        }

        /// <summary>
        /// Null when no listed drive has that path.
        /// </summary>
        public DriveItem GetAdavDriveByPath(string sPath)
        {
            ListViewItem listItem = FindListViewItem(drive => drive.DriveLetter == sPath);
            return listItem != null ? (DriveItem)listItem.Tag : null;
        }

        /// <summary>
        /// Lists all drives again; the chosen drive stays chosen while it is there.
        /// </summary>
        public void UpdateDrives()
        {
            AdavDriveHelper.InitAdav();

            // The path is read before Clear, because clearing drops the selection and the
            // SelectionChanged handler then sets SelectedDestinationDrive to null.
            string sSelected = m_data.SelectedDestinationDrive != null ? m_data.SelectedDestinationDrive.DriveLetter : null;
            m_ListView.Items.Clear();
            for (int i = 0; i < ADAV.DriveCount; i++)
            {
                m_ListView.Items.Add(CreateListViewItem(new DriveItem(ADAV.GetDrive(i))));
            }
            SelectDrive(sSelected);
        }

        /// <summary>
        /// Called from the library's drive-change callback, which may run on another thread.
        /// </summary>
        public void UpdateDrive(IntPtr adavDrive, ADAV.DriveChangeStatus nStatus)
        {
            // BeginInvoke queues the work on the list's UI thread and returns at once, so the
            // library callback does not wait for the list to change.
            m_ListView.Dispatcher.BeginInvoke(new Action(delegate
            {
                log.Info("DriveListView - drive changed: " + nStatus);

                // A null drive for the handle is taken to mean the drive has gone.
                Drive drive = ADAV.GetDrive(adavDrive);
                // Items are matched by library handle, not by path.
                ListViewItem listItem = FindListViewItem(item => item.BaseDrive.Handle == adavDrive);
                if (drive == null)
                {
                    if (listItem != null)
                        m_ListView.Items.Remove(listItem);
                }
                else if (listItem == null)
                {
                    m_ListView.Items.Add(CreateListViewItem(new DriveItem(drive)));
                }
                else
                {
                    // Only the content is rebuilt. Tag and selection stay, and the old DriveItem
                    // reads its state live from the base drive.
                    listItem.Content = CreateContent((DriveItem)listItem.Tag);
                }

                // After the selected drive was removed, or when nothing was chosen, this picks the
                // first drive driveOkCheck accepts.
                if (m_ListView.SelectedItem == null)
                    SelectDrive(null);
            }));
        }

        private ListViewItem FindListViewItem(Func<DriveItem, bool> match)
        {
            foreach (ListViewItem listItem in m_ListView.Items)
            {
                if (match((DriveItem)listItem.Tag))
                    return listItem;
            }
            return null;
        }

        /// <summary>
        /// Selects the drive with that path, or else the first one whose disc can take the
        /// archive.
        /// </summary>
        private void SelectDrive(string sPath)
        {
            ListViewItem listItem = FindListViewItem(drive => drive.DriveLetter == sPath);
            // For example, if the saved "E:" is no longer listed, the first acceptable drive is
            // chosen. If none is acceptable, SelectedItem becomes null and the data's drive is
            // cleared.
            if (listItem == null)
                listItem = FindListViewItem(drive => m_data.driveOkCheck(drive));
            m_ListView.SelectedItem = listItem;
        }

        private ListViewItem CreateListViewItem(DriveItem drive)
        {
            ListViewItem listItem = new ListViewItem();
            listItem.Tag = drive;
            listItem.Content = CreateContent(drive);
            return listItem;
        }

        private UIElement CreateContent(DriveItem drive)
        {
            string sState;
            if (drive.IsLoading)
            {
                sState = Lang._("PrivacyProtector.DriveListView.Loading", "Loading...");
            }
            else if (!drive.HasDisc)
            {
                sState = Lang._("PrivacyProtector.DriveListView.NoDisc", "No disc");
            }
            else
            {
                string sValue = "";
                string sUnit = "";
                common.bytesToDisplayData(drive.Disc.CapacityBytes, ref sValue, ref sUnit);
                sState = Utils.MediumTypeToString(drive.Disc.MediumType) + ", " + sValue + sUnit;
                // For example, a capacity of 4700000000 bytes shows as "4.38 GB", formatted in the
                // current culture.
                if (drive.Disc.IsEmpty)
                    sState += ", " + Lang._("PrivacyProtector.DriveListView.Empty", "empty");
            }

            Button openTrayButton = new Button();
            openTrayButton.Content = Lang._("PrivacyProtector.DriveListView.OpenTray", "Open tray");
            // The command is looked up from the ListView upward. If it is not found, Command stays
            // null and the button does nothing.
            openTrayButton.Command = m_ListView.TryFindResource("OpenTrayCommand") as ICommand;
            openTrayButton.CommandParameter = drive.DriveLetter;
            DockPanel.SetDock(openTrayButton, Dock.Right);

            TextBlock text = new TextBlock();
            text.Text = drive.DriveLetter + " " + drive.Name + " - " + sState;
            text.VerticalAlignment = VerticalAlignment.Center;

            DockPanel panel = new DockPanel();
            // The button is docked right and added before the text, because DockPanel by default
            // lets its last child fill the remaining space.
            panel.Children.Add(openTrayButton);
            panel.Children.Add(text);
            return panel;
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListViewItem listItem = m_ListView.SelectedItem as ListViewItem;
            // When nothing is selected, the data's destination drive becomes null.
            m_data.SelectedDestinationDrive = listItem != null ? (DriveItem)listItem.Tag : null;
        }
    }
}
