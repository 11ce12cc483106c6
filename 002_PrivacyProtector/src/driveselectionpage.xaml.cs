/*
 * Provides the wizard page where the user picks an optical drive to burn the encrypted data to,
 * and decides whether the wizard may move on. On entry it refreshes the data to burn and the drive
 * list. It then registers a drive-change callback on the shared EncryptionBurnDiscData, so drive
 * changes reach the list view while the page is shown; leaving the page clears that callback. The
 * list view and the page share that data object, and CanLeavePage reads the selected drive from
 * it. Moving forward runs a chain of checks on the drive and its disc; each failure shows a
 * message and keeps the user on the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Windows.Forms;

using Common;
using Common.Logging.Classes;

using PrivacyProtector.wizard.classes;

using Ash_Lang2.Interop;
using Adav2.Interop;

using Peru;
using Common.Logging.Interfaces;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaction logic for DriveSelectionPage.xaml
    /// </summary>
    public partial class DriveSelectionPage : System.Windows.Controls.UserControl, IWizardPage
    {
        static private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Wraps the DrivesListView control and answers drive lookups; drive-change callbacks,
        /// refreshes and the open-tray command all go through it.
        /// </summary>
        private wizard.controls.DriveListView m_DriveListView;

        /// <summary>
        /// Shared wizard data, also used as DataContext, so bindings and this code see the same
        /// selected drive.
        /// </summary>
        private EncryptionBurnDiscData m_data;

        public DriveSelectionPage(EncryptionBurnDiscData data)
        {
            // init data object
            m_data = data;

            // Must run before the list view wrapper is created, because DrivesListView only exists
            // after the XAML is loaded.
            InitializeComponent();

            // now that components are initialized, set datacontext
            DataContext = data;

            // create DriveListView (for UI handling)
            m_DriveListView = new wizard.controls.DriveListView(DrivesListView, data);
        }

        #region IWizardpage Members

        /// <summary>
        /// Checks run in a fixed order: selection, loading state, disc present, usability, erase
        /// question, capacity. The first one that fails returns false and the user stays on the
        /// page.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            // Going back skips every check so the user can always return; defaults are still
            // stored.
            if (!nextPage)
            {
                m_data.StoreDefaultValues();   // only store if backbutton is pressed
                return true;
            }

            wizard.classes.DriveItem item = m_data.SelectedDestinationDrive;

            if (item == null)
            {
                String strText    = Lang._("PrivacyProtector.DriveSelectionPage.NoSelectedDrive.Text", @"No drive selected. Please select a drive.");
                String strCaption = Lang._("PrivacyProtector.DestinationPage.Error.Caption", @"Error");

                MainWindow.Instance.ShowMessage(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // A drive that is still loading may not report its disc state yet, so the disc checks
            // below would not be reliable.
            if (item.IsLoading)              // wenn Drive noch amn Laden ist => Meldung und Abbruch
            {
                String strText    = Lang._("PrivacyProtector.DriveSelectionPage.DriveIsLoading.Text", @"The selected drive is currently loading. Please wait until this process is completed.");
                String strCaption = Lang._("PrivacyProtector.DestinationPage.Error.Caption", @"Error");

                MainWindow.Instance.ShowMessage(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            if (!item.HasDisc)
            {
                String strText = Lang._("PrivacyProtector.DriveSelectionPage.DriveIsEmpty.Text", @"The selected drive is empty. Please insert a disc.");
                String strCaption = Lang._("PrivacyProtector.DestinationPage.Error.Caption", @"Error");

                MainWindow.Instance.ShowMessage(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            log.Info("Driveselectionpage - selected drive: " + item.DriveLetter);

            //
            // Check if the disc can be used
            //
            Disc disk = item.Disc;

            // is unwritable, or a written disc that can't be erased
            if ((!disk.IsWritable && !disk.IsErasable) || (disk.IsWritable && !disk.IsEmpty && !disk.IsErasable))
            {
                // Reached when the disc is neither writable nor erasable, or is writable but holds
                // data and can't be erased. For example, a written non-erasable disc stops here,
                // while an erasable disc with data goes on to the erase question.
                String strText = Lang._("PrivacyProtector.DriveSelectionPage.DiscNotWritable.Text", @"The disc is not writable. Please insert a writable disc.");

                String strCaption = Lang._("PrivacyProtector.DestinationPage.Error.Caption", @"Error");

                MainWindow.Instance.ShowMessage(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // check for erasable medium
            if(disk.IsErasable && !disk.IsEmpty)
            {
                // Only non-empty erasable discs reach this question. No keeps the user on the
                // page; Yes lets the remaining checks run, and this method erases nothing itself.
                String strDiscMediaType = Utils.MediumTypeToString(disk.MediumType);

                // The %MEDIUMTYPE% placeholder is replaced with the readable medium name, in both
                // the text and the caption.
                String strTextErase = Lang._("PrivacyProtector.DriveSelectionPage.Message.EraseMedium.Text", @"Would you like to erase the %MEDIUMTYPE%?");
                strTextErase = strTextErase.Replace("%MEDIUMTYPE%", strDiscMediaType);

                String strCaptionErase = Lang._("PrivacyProtector.DriveSelectionPage.Message.EraseMedium.Caption", @"There is data available on the %MEDIUMTYPE%");
                strCaptionErase = strCaptionErase.Replace("%MEDIUMTYPE%", strDiscMediaType);


                if (MainWindow.Instance.ShowMessage(strTextErase, strCaptionErase, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            // Check size of destination disk
            if (disk.CapacityBytes <= m_data.BurnDataSize)
            {
                // Compares the disc's total capacity, not free space. Because the test is <=, a
                // payload exactly equal to the capacity is also refused.
                String strDiscMediaType = Utils.MediumTypeToString(disk.MediumType);

                String strText = Lang._("PrivacyProtector.DriveSelectionPage.Message.NotEnoughSpace.Text", @"There is not enough space on the %MEDIUMTYPE%.
Please remove some files or use a medium with more space.");
                strText = strText.Replace("%MEDIUMTYPE%", strDiscMediaType);

                String strCaption = Lang._("PrivacyProtector.DriveSelectionPage.Message.NotEnoughSpace.Caption", @"Not enough space");

                MainWindow.Instance.ShowMessage(strText, strCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Defaults are stored only after every forward check has passed.
            m_data.StoreDefaultValues();
            return true;
        }

        public string HelpTopic
        {
            get { return PrivacyProtector.classes.Globals.HelpIDDriveSelectionPage; }
        }

        public IWizardPage Next
        {
            get;
            set;
        }

        #endregion

        #region DrivesBackgroundWorker Callbacks

        /// <summary>
        /// Target of the delegate registered in OnEnter; it hands the native drive handle and the
        /// change status to the list view.
        /// </summary>
        public void DriveChangedCallbackFunc(IntPtr adavDrive, ADAV.DriveChangeStatus nStatus)
        {
            m_DriveListView.UpdateDrive(adavDrive, nStatus);
        }


        #endregion

        public void UpdateDrives()
        {
            m_DriveListView.UpdateDrives();
        }

        public void OnEnter(bool nextPage)
        {
            // The step indicator's page number and total come from the shared data on every entry.
            stepControl.setStep(m_data.SelectDiscDrivePageNumber, m_data.TotalPageNumbers);
            stepControl.StepDescription = m_data.SelectDiscDrivePageDescription;

            // Runs on every entry, before the drive list is refreshed.
            m_data.UdpateFilesToBurnData();

            UpdateDrives();

            // The callback is only set while this page is active, because OnLeave sets it back to
            // null.
            m_data.DriveChangedCallback = new ADAV.DriveChangedCallback(DriveChangedCallbackFunc);

            // Evaluated once per entry; in this code, later drive callbacks don't update the "no
            // drives" overlay.
            noDrivesBorder.Visibility = (m_DriveListView.IsEmpty)? Visibility.Visible : Visibility.Collapsed;
        }

        public void OnEntered(bool nextPage)
        {
        }
  
        public void OnLeave(bool nextPage)
        {
            m_data.DriveChangedCallback = null;
        }

        public IWizardPage Prev
        {
            get;
            set;
        }

        /// <summary>
        /// The command parameter is the drive path string. An unknown path, or an item without a
        /// BaseDrive, is ignored without any message.
        /// </summary>
        private void OpenTrayClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            log.Info("Driveselectionpage - open command executed: " + e.Parameter);
            wizard.classes.DriveItem item = m_DriveListView.GetAdavDriveByPath(e.Parameter as string);

            if(item != null)
            {
                if(item.BaseDrive != null)
                {
                    item.OpenTray();
                }
            }
        }

        /// <summary>
        /// The command is always enabled; setting Handled stops the query from routing further.
        /// </summary>
        private void OpenTrayClicked_CommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = true;
        }

    }
}
