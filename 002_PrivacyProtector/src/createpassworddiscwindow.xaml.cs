/*
 * Lets the user pick a USB drive from a list and write a password file, called a security key,
 * onto it. A UsbDriveListView wraps the XAML list and the main window's drive manager, and changes
 * to its item collection start storyboards that show or hide a "no device" caption. The create
 * button checks the selection, the free space and whether the drive already holds a key. It then
 * calls HandleCreatePasswordFile, which can retry after a write failure. After any attempt the
 * manager refreshes that drive and the list is reloaded, so the shown state matches what is now on
 * the drive.
 */
namespace PrivacyProtector
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Runtime.InteropServices;
    using System.Windows.Threading;
    using Common.Logging.Interfaces;
    using Common.Logging.Classes;
    using Peru;
    using PrivacyProtector.wizard.classes;
    using PrivacyProtector.Interop.classes;
    using PrivacyProtector.classes;
    using PrivacyProtector.wizard.controls;


    public partial class CreatePasswordDiscWindow : global::System.Windows.Controls.UserControl
    {
        /// <summary>
        /// One logger is shared by all instances of this control.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Holds the drive list contents; its ListViewItems collection decides whether the "no
        /// device" caption is shown.
        /// </summary>
        private UsbDriveListView m_DriveListView;
        
        /// <summary>
        /// InitializeComponent must run first, because DrivesListView is an element created from
        /// the XAML and is null until then.
        /// </summary>
        public CreatePasswordDiscWindow()
        {
            this.InitializeComponent();

            m_DriveListView = new UsbDriveListView(DrivesListView, MainWindow.Instance.GetUsbmanger());
            m_DriveListView.ListViewItems.CollectionChanged += ListViewItems_CollectionChanged;
        }

        /// <summary>
        /// The finalizer unsubscribes, but it only runs when the control is garbage collected, so
        /// the handler stays attached for the control's whole life.
        /// </summary>
        ~CreatePasswordDiscWindow()
        {
            m_DriveListView.ListViewItems.CollectionChanged -= ListViewItems_CollectionChanged;
        }

        /// <summary>
        /// Runs on every add, remove or reset of the drive items, so the caption follows the count
        /// each time. For example, unplugging the last stick drops the count to 0 and starts the
        /// show storyboard.
        /// </summary>
        void ListViewItems_CollectionChanged(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Caption visible when num. drives == 0
            if (m_DriveListView.ListViewItems.Count == 0)
            {
                BeginStoryboard((Storyboard)Resources["showNoDeviceFound"]);
            }
            else
            {
                BeginStoryboard((Storyboard)Resources["hideNoDeviceFound"]);
            }
        }

        /// <summary>
        /// Public so that other code can refresh the list; it delegates to the list view wrapper.
        /// </summary>
        public void UpdateDrives()
        {
            m_DriveListView.UpdateDrives();
        }

        /// <summary>
        /// The list is filled each time the control is loaded, not only once in the constructor.
        /// </summary>
        private void UserControl_Loaded(object sender, global::System.Windows.RoutedEventArgs e)
        {
            UpdateDrives();
        }

        /// <summary>
        /// Creates the password disc, does the error handling
        /// </summary>
        private bool HandleCreatePasswordFile(string sDriveLetter)
        {
            // Joins the drive letter and Globals.PasswordFilename with a backslash, then turns the
            // native path into a Peru.Uri for the create call.
            string sFilename = sDriveLetter + @"\" + Globals.PasswordFilename;
            Peru.Uri filename = Peru.Pathes.NativePathToUri(sFilename);
            
            log.Info("trying create passwordfile : " + sFilename);
            // The loop only repeats after a general failure that the user chose to retry; success
            // and write protection both return from inside it.
            while (true)
            {
                int nResult = PPApp.Instance.TryCreatePasswordFile(filename);
                string sMsgTmp;
                string sMsgCaption;
                log.Info("create passwordfile result: " + nResult.ToString());

                // A result of 1 means the file was created, and -10 means the drive is write
                // protected; any other value is handled below as a write error.
                if (nResult == 1)
                {
                    sMsgTmp = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.Ok.Text", "File successful created.");
                    sMsgCaption = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.ok.Caption", "Your security key was successfully created");
                    MainWindow.Instance.ShowMessage(sMsgTmp, sMsgCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return true;
                }
                else if (nResult == -10)
                {
                    sMsgTmp = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.WriteProtected.Text", "Drive is write protected");
                    sMsgCaption = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.WriteProtected.Caption", "Can't write to the selected destination.\n Please select another drive.");
                    MainWindow.Instance.ShowMessage(sMsgTmp, sMsgCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                sMsgTmp = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.WriteError.Text", "Write error");
                sMsgCaption = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.WriteError.Caption", "Can't write to the selected destination.\n Try again?.");
                // Only a No answer ends the retry loop; any other answer calls
                // TryCreatePasswordFile again with the same path.
                if (MainWindow.Instance.ShowMessage(sMsgTmp, sMsgCaption, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.No)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Opens the help topic for this page through the main window.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowHelp(Globals.HelpIDCreatePasswordDrivePage);
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            string sDriveLetter = m_DriveListView.SelectedItemDriveLetter;
            log.Info("CreatePasswordDiscWindow - create button click itemletter: " + sDriveLetter);

            // A null or empty letter means no drive is selected in the list.
            if (sDriveLetter == null || sDriveLetter.Length == 0)
            {
                string sMsgTmp = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.NoDriveSelected.Text", "Please select a drive.");
                string sMsgCaption = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.NoDriveSelected.Caption", "No destination drive");
                MainWindow.Instance.ShowMessage(sMsgTmp, sMsgCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The item is looked up again from the drive manager by letter, so the checks below
            // use the manager's current FreeSpace and State values.
            UsbDriveItem item = MainWindow.Instance.GetUsbmanger().GetItem(sDriveLetter);

            // Refuses drives whose FreeSpace is below 50000 before any write is tried. For
            // example, 49999 is refused and 50000 passes.
            if (item.FreeSpace < 50000)
            {
                string sMsgTmp = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.NotEnoughSpace.Text", "There is not enough free space on the selected drive.");
                string sMsgTitle = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.NotEnaughSpace.Caption", "Not enough free space");
                MainWindow.Instance.ShowMessage(sMsgTmp, sMsgTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Any state other than pw_NoPassword counts as the drive already holding a key. The
            // user must then confirm twice, and Cancel at either prompt stops the whole operation.
            if (item.State != UsbDriveItem.PasswordState.pw_NoPassword)
            {
                {
                    string sMsgTmp = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.DriveContainsPasswordFirstStep.Text", "The selected drive already contains a security key.\n Do you want to continue?");
                    string sMsgTitle = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.DriveContainsPasswordFirstStep.Caption", "Destination drive contains a security key");
                    if (MainWindow.Instance.ShowMessage(sMsgTmp, sMsgTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }

                {
                    string sMsgTmp = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.DriveContainsPasswordSecondStep.Text", "Warning! After overwriting the security key, it is impossible to decrypt files, which were encrypted with this key.\n Do you really want to continue?");
                    string sMsgTitle = Ash_Lang2.Interop.Lang._("PrivacyProtector.CreatePasswordStick.DriveContainsPasswordSecondStep.Caption", "Destination drive contains a security key");
                    if (MainWindow.Instance.ShowMessage(sMsgTmp, sMsgTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }
            }

            // The result of the create attempt is not used. The drive refresh and list reload run
            // after success and failure alike.
            HandleCreatePasswordFile(item.DriveLetter);
            MainWindow.Instance.GetUsbmanger().UpdateDrive(item.DriveLetter);
            UpdateDrives();
        }        
    }
}
