/*
 * Builds the application's wizards and single views and shows them in a host Border by replacing
 * its Child, usually followed by the "wizardNextIn" storyboard. Each wizard runner creates one
 * data object from a registry base key, loads its defaults, fills in localized texts, an icon and
 * page numbers, and passes that same object to every page, so the pages share state through it.
 * Pages are chained by Next and Prev and handed to createWizard, which wires help, abort and
 * animations and hooks the progress events of abortable pages. Those events then switch the
 * wizard's abort and Next buttons.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;
using Common;
using Common.Wizard;
using Common.Wizard.Interfaces;
using Peru;
using PrivacyProtector.classes;
using PrivacyProtector.wizard.classes;

namespace PrivacyProtector.wizard.classes
{
    /// <summary>
    /// Only static methods follow, so no state is kept between calls: every runner builds a fresh
    /// data object, fresh pages and a fresh wizard each time it is invoked.
    /// </summary>
    [DesignerCategory("Code")]
    internal class WizardRunners
    {
        #region public style methods

        /// <summary>
        /// Sets up the four-page encryption wizard: file selection, destination, password and
        /// options, then a status page that runs an EncryptingBackgroundWorker. All four pages are
        /// built on the same EncryptionData, so what is chosen on one page is what the worker reads
        /// at the end.
        /// </summary>
        public static void doEncryptDataWizard(Border parentWindow, IMainWindow mainWindow)
        {
            // Defaults are loaded before any field is set in this method, so every value assigned
            // below takes precedence over what InitDefaultValues put there.
            var wizardData = new EncryptionData(Globals.REG_ENCRYPT_BASEKEY);
            wizardData.InitDefaultValues();

            //set some special bits in wizard data
            wizardData.NoFilesSelectedErrorText =
                Lang._("PrivacyProtector.FileSelectorPage.NoFilesEncryption.Text",
                       "Please select at least one file or non-empty folder to be encrypted.");
            // Each Lang._ call passes a text key and an English string; the no-files key and
            // caption and the page description keys are shared with the burn and mail runners, so
            // a wording change here affects those wizards too.
            wizardData.NoFilesSelectedErrorCaption =
                Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption", "No file selected");
            wizardData.FinishedSuccessCaption =
                Lang._("PrivacyProtector.Encryption.Finish.Caption", "Encryption finished.");
            wizardData.FinishedSuccessMessage =
                Lang._("PrivacyProtector.Encryption.Finish.Message",
                       "The encryption process was successfully finished.");

            wizardData.PageMainTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.MainTitle",
                                              "Encrypt data");
            wizardData.PageSubTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.SubTitle",
                                             "Encrypt important data");
            // The icon is looked up by key in the application-wide resources; the resource indexer
            // gives null for a missing key, and the cast then yields a null icon rather than
            // throwing.
            string s = @"Wizard.TitlebarIcon.Encrypt";
            wizardData.TitlePageIcon = (ImageSource) Application.Current.Resources[s];

            wizardData.FileSelectionPageDescription = Lang._("PrivacyProtector.Encryption.FileSelectorPage.Description",
                                                             "Please select files or folders...");
            wizardData.DestinationPageDescription = Lang._("PrivacyProtector.Encryption.DestinationPage.Description",
                                                           "Please select a folder...");
            wizardData.PasswordPageDescription =
                Lang._("PrivacyProtector.Encryption.PasswordAndOptionsPage.Description",
                       "Please enter a password that will be used for encryption. You can also select a file that will be used as a key file or attach a security key.");
            wizardData.CryptStatusPageDescription =
                Lang._("PrivacyProtector.Encryption.CryptStatusPage.Description", "Your encrypted data is generated");

            // Each runner assigns its own WizardMode value: plain encryption here, and burn, mail
            // and decrypt in the others; the delete runner assigns none.
            wizardData.wizardMode = WizardBaseData.WizardMode.wm_EncryptFiles;


            //create pages
            var fileSelectorPage = new FileSelectorPage(wizardData);
            var destinationPage = new DestinationPage(wizardData);
            var passwordAndOptionsPage = new PasswordAndOptionsPage(wizardData);
            var cryptingStatusPage = new CryptingStatusPage(wizardData);
            // The burn runner builds this same worker type with true instead of false; that flag
            // is the only difference in how the two runners construct it.
            cryptingStatusPage.BackgroundWorker = new EncryptingBackgroundWorker(wizardData, false);

            //set total page numbers
            wizardData.TotalPageNumbers = 4;

            //set page numbers
            wizardData.FileSelectionPageNumber = 1;
            // The numbers follow the order of the Next links below, and the total equals the count
            // of pages created here, four.
            wizardData.DestinationPageNumber = 2;
            wizardData.PasswordPageNumber = 3;
            wizardData.CryptStatusPageNumber = 4;

            //link up the pages
            fileSelectorPage.Next = destinationPage;
            // Only these links are set: the first page keeps a null Prev and the status page a
            // null Next, so the chain ends at both sides, which createWizard's walk over Next
            // relies on to stop.
            destinationPage.Next = passwordAndOptionsPage;
            passwordAndOptionsPage.Next = cryptingStatusPage;

            destinationPage.Prev = fileSelectorPage;
            passwordAndOptionsPage.Prev = destinationPage;
            cryptingStatusPage.Prev = passwordAndOptionsPage;

            //create teh wizard
            var wizard = createWizard(fileSelectorPage, Globals.HelpIDPrefixEncryptWizard);
            // Replacing Child drops whatever view the Border held before; the storyboard is then
            // started on the Border itself to animate the new wizard in.
            parentWindow.Child = wizard;
            
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Handles the wizard's abort button: only a current page that implements
        /// IAbortableWizardPage is told to abort; for any other page, or a null page, the as cast
        /// yields null and the click does nothing.
        /// </summary>
        private static void wizard_AbortClick(object sender, IWizardPage currentPage)
        {
            var abortablePage = currentPage as IAbortableWizardPage;

            if (abortablePage != null)
            {
                abortablePage.AbortProcess();
            }
        }

        /// <summary>
        /// Builds the six-page encrypt-and-burn wizard, but only after checking for a disc
        /// recorder; without one it shows an error, sends the main window back to the start page
        /// and returns without creating any data or pages.
        /// </summary>
        public static void doEncryptDataToDiscWizard(Border parentWindow, IMainWindow mainWindow)
        {
            //is a burner installed in the system at all?
            if (!AdavDriveHelper.IsRecorderInstalled())
            {
                //no -> stop here
                string errorMessage = Ash_Lang2.Interop.Lang._("PrivacyProtector.NoDiscRecorderDetected.Text",
                                                               "No compatible disc recorder found in your system");
                string errorTitle = Ash_Lang2.Interop.Lang._("PrivacyProtector.NoDiscRecorderDetected.Caption",
                                                             "No disc recorder found");
                MainWindow.Instance.ShowMessage(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                MainWindow.Instance.HandleMainCommand(MainCommands.menu_startpage);
                return;
            }


            var wizardData = new EncryptionBurnDiscData(Globals.REG_ENCRYPTTODISC_BASEKEY);
            wizardData.InitDefaultValues();
            // AllowDeleteAfterBurn is switched on and the destination starts as the system temp
            // path, converted by Pathes.NativePathToUri into the Uri form DestinationFolderUri
            // holds. Both are set after InitDefaultValues, so they replace its values for these
            // fields.
            wizardData.AllowDeleteAfterBurn = true;
            wizardData.DestinationFolderUri = Pathes.NativePathToUri(System.IO.Path.GetTempPath());

            //set some special bits in wizard data
            wizardData.NoFilesSelectedErrorText =
                Lang._("PrivacyProtector.FileSelectorPage.NoFilesEncryption.Text",
                       "Please select at least one file or non-empty folder to be encrypted.");
            wizardData.NoFilesSelectedErrorCaption =
                Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption", "No file selected");
            wizardData.FinishedSuccessCaption =
                Lang._("PrivacyProtector.EncryptAndBurn.Finish.Caption", "Burning finished.");
            wizardData.FinishedSuccessMessage =
                Lang._("PrivacyProtector.EncryptAndBurn.Finish.Message",
                       "The data disc was successfully encrypted and burned.");

            wizardData.PageMainTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.ToDisc.MainTitle",
                                              "Encrypt data to disc");
            wizardData.PageSubTitle = Lang._("PrivacyProtector.Encryption.FileSelectorPage.ToDisc.SubTitle",
                                             "Encrypt important data and store them on disc");
            string s = @"Wizard.TitlebarIcon.Burn";
            wizardData.TitlePageIcon = (ImageSource) Application.Current.Resources[s];

            wizardData.FileSelectionPageDescription = Lang._("PrivacyProtector.Encryption.FileSelectorPage.Description",
                                                             "Please select files or folders...");
            wizardData.DestinationPageDescription = Lang._("PrivacyProtector.Encryption.DestinationPage.Description",
                                                           "Please select a folder...");
            wizardData.PasswordPageDescription =
                Lang._("PrivacyProtector.Encryption.PasswordAndOptionsPage.Description",
                       "Please enter a password that will be used for encryption. You can also select a file that will be used as a key file or attach a security key.");
            wizardData.CryptStatusPageDescription =
                Lang._("PrivacyProtector.Encryption.CryptStatusPage.Description", "Your encrypted data is generated");
            wizardData.SelectDiscDrivePageDescription =
                Lang._("PrivacyProtector.Encryption.SelectDiscDrive.Description",
                       "Please select your disc writer and the writing speed.");
            wizardData.BurnStatusPageDescription =
                Lang._("PrivacyProtector.Encryption.BurnStatusPage.Description", "Burning encrypted data");

            wizardData.wizardMode = WizardBaseData.WizardMode.wm_EncryptBurnFiles;


            //create pages
            var fileSelectorPage = new FileSelectorPage(wizardData);
            var destinationPage = new DestinationPage(wizardData);
            var passwordAndOptionsPage = new PasswordAndOptionsPage(wizardData);
            var cryptingStatusPage = new CryptingStatusPage(wizardData);
            cryptingStatusPage.BackgroundWorker = new EncryptingBackgroundWorker(wizardData, true);
            // Set only in this runner, where the status page has a following page, drive
            // selection, unlike the status pages of the other runners.
            cryptingStatusPage.AutoAdvanceToNextPage = true;
            var driveSelectionPage = new DriveSelectionPage(wizardData);
            var burnStatusPage = new BurnStatusPage(wizardData);
            // Burning runs in a second worker on its own status page, which comes after drive
            // selection.
            burnStatusPage.BackgroundWorker = new BurnDataDiscWorker(wizardData);

            //set total page numbers
            wizardData.TotalPageNumbers = 6;

            //set page numbers
            wizardData.FileSelectionPageNumber = 1;
            wizardData.DestinationPageNumber = 2;
            wizardData.PasswordPageNumber = 3;
            wizardData.CryptStatusPageNumber = 4;
            wizardData.SelectDiscDrivePageNumber = 5;
            wizardData.BurnStatusPageNumber = 6;

            //link up the pages
            fileSelectorPage.Next = destinationPage;
            destinationPage.Next = passwordAndOptionsPage;
            passwordAndOptionsPage.Next = cryptingStatusPage;
            cryptingStatusPage.Next = driveSelectionPage;
            driveSelectionPage.Next = burnStatusPage;

            destinationPage.Prev = fileSelectorPage;
            passwordAndOptionsPage.Prev = destinationPage;
            cryptingStatusPage.Prev = passwordAndOptionsPage;
            // Prev from drive selection skips the crypting status page and points straight at the
            // password page, as cryptingStatusPage.Prev does, so going back from drive selection
            // does not show the status page again.
            driveSelectionPage.Prev = passwordAndOptionsPage;
            burnStatusPage.Prev = driveSelectionPage;

            //create teh wizard
            var wizard = createWizard(fileSelectorPage, Globals.HelpIDPrefixEncryptBurnWizard);
            parentWindow.Child = wizard;
            
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Builds the DefaultWizard used by every multi-page runner here, with helpId, one of the
        /// HelpIDPrefix values, going to the NavigationControl. The wizard starts on firstPage,
        /// which is also where the walk for abortable pages begins, so every page that needs abort
        /// handling must be reachable from it through Next.
        /// </summary>
        private static DefaultWizard createWizard(IWizardPage firstPage, string helpId)
        {
            var wizard = new DefaultWizard();
            // Help requests are forwarded to the main window with the topic string the wizard
            // supplies.
            wizard.HelpClick += (s, sHelpTopic) => MainWindow.Instance.ShowHelp(sHelpTopic);
            wizard.NavigationControl = new NavigationControl(helpId);
            wizard.CurrentPage = firstPage;
            // AbortClick and the ProgressChange handler below are static methods, so subscribing
            // them ties no runner object to the wizard.
            wizard.AbortClick += wizard_AbortClick;

            //set animations
            wizard.SbNextIn = (Storyboard) MainWindow.Instance.Resources["wizardNextIn"];
            wizard.SbPrevIn = (Storyboard) MainWindow.Instance.Resources["wizardPrevIn"];
            wizard.SbNextOut = (Storyboard) MainWindow.Instance.Resources["wizardOut"];
            wizard.SbPrevOut = (Storyboard) MainWindow.Instance.Resources["wizardOut"];

            //lets have a look at if the wizard has abortable pages and attach the event handlers as needed
            IWizardPage currPage = firstPage;

            // The loop stops at the first null Next, so the links must form a chain that ends; a
            // cycle in Next would keep it running. Prev links are not followed, so a page
            // reachable only through Prev gets no handlers.
            while (currPage != null)
            {
                var abortablePage = currPage as IAbortableWizardPage;

                if (abortablePage != null)
                {
                    //assign the event handlers
                    abortablePage.ParentWizard = new WeakReference(wizard);
                    abortablePage.ProgressChange += abortableWizardPage_ProgressChange;
                }

                //next page
                currPage = currPage.Next;
            }

            return wizard;
        }

        /// <summary>
        /// Turns a page's progress state into navigation control state: Start shows the abort
        /// button, None hides it, and End hides it and enables Next only when the page was not
        /// aborted. For example, End with IsAborted true leaves Next disabled. Any other state
        /// throws ArgumentOutOfRangeException. The casts hold for wizards built by createWizard,
        /// which always installs a NavigationControl.
        /// </summary>
        private static void abortableWizardPage_ProgressChange(IWizard wizard, IAbortableWizardPage sender,
                                                               Constants.ProgressState state)
        {
            switch (state)
            {
                case Constants.ProgressState.Start:
                    ((NavigationControl) wizard.NavigationControl).AbortButtonVisible = true;
                    break;
                case Constants.ProgressState.None:
                    ((NavigationControl) wizard.NavigationControl).AbortButtonVisible = false;
                    break;
                case Constants.ProgressState.End:
                    ((NavigationControl) wizard.NavigationControl).AbortButtonVisible = false;
                    ((NavigationControl) wizard.NavigationControl).NextButtonEnabled = !sender.IsAborted;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }

        /// <summary>
        /// Builds the five-page encrypt-and-mail wizard after checking that a mail client is
        /// available; without one it reports an error, returns to the start page and builds
        /// nothing. Unlike the other encryption wizards, a mail settings page sits between the
        /// password page and the status page.
        /// </summary>
        public static void doEncryptDataToMailWizard(Border parentWindow, IMainWindow mainWindow)
        {
            //is our mailer available???
            if (!MailManager.IsMailerAvailable())
            {
                //no -> stop here
                string errorMessage = Ash_Lang2.Interop.Lang._("PrivacyProtector.NoMailClientDetected.Text",
                                                               "No default mail client detected on your system");
                string errorTitle = Ash_Lang2.Interop.Lang._("PrivacyProtector.NoMailClientDetected.Caption",
                                                             "Mail client error");
                MainWindow.Instance.ShowMessage(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                MainWindow.Instance.HandleMainCommand(MainCommands.menu_startpage);
                return;
            }


            var wizardData = new EncryptionMailData(Globals.REG_ENCRYPTMAIL_BASEKEY);
            wizardData.InitDefaultValues();

            //set some special bits in wizard data
            wizardData.NoFilesSelectedErrorText =
                Lang._("PrivacyProtector.FileSelectorPage.NoFilesEncryption.Text",
                       "Please select at least one file or non-empty folder to be encrypted.");
            wizardData.NoFilesSelectedErrorCaption =
                Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption", "No file selected");
            wizardData.FinishedSuccessCaption =
                Lang._("PrivacyProtector.EncryptAndMail.Finish.Caption", "Mail created.");
            wizardData.FinishedSuccessMessage =
                Lang._("PrivacyProtector.EncryptAndMail.Finish.Message",
                       "The mail with the encrypted files was successfully created.");
            wizardData.PageMainTitle =
                Lang._("PrivacyProtector.Encryption.FileSelectorPage.ViaMail.MainTitle",
                       "Encrypt files and send them via mail");
            wizardData.PageSubTitle =
                Lang._("PrivacyProtector.Encryption.FileSelectorPage.ViaMail.SubTitle",
                       "Encrypt important files and send them via mail");
            string s = @"Wizard.TitlebarIcon.Mail";
            wizardData.TitlePageIcon = (ImageSource) Application.Current.Resources[s];

            wizardData.FileSelectionPageDescription = Lang._("PrivacyProtector.Encryption.FileSelectorPage.Description",
                                                             "Please select files or folders...");
            wizardData.DestinationPageDescription = Lang._("PrivacyProtector.Encryption.DestinationPage.Description",
                                                           "Please select a folder...");
            wizardData.PasswordPageDescription =
                Lang._("PrivacyProtector.Encryption.PasswordAndOptionsPage.Description",
                       "Please enter a password that will be used for encryption. You can also select a file that will be used as a key file or attach a security key.");
            wizardData.MailSettingsPageDescription =
                Lang._("PrivacyProtector.Encryption.MailSettingsPage.Description",
                       "Adjust mail dispatch settings.");
            wizardData.CryptStatusPageDescription =
                Lang._("PrivacyProtector.Encryption.StatusPage.Description",
                       "Your encrypted data is generated");

            wizardData.wizardMode = WizardBaseData.WizardMode.wm_EncryptMailFiles;


            //create pages
            var fileSelectorPage = new FileSelectorPage(wizardData);
            var destinationPage = new DestinationPage(wizardData);
            var passwordAndOptionsPage = new PasswordAndOptionsPage(wizardData);
            var mailSettingsPage = new MailSettingsPage(wizardData);
            var cryptingStatusPage = new CryptingStatusPage(wizardData);

            // One worker, EncryptingAndMailBackgroundWorker, covers this status page; no page
            // follows it, unlike the burn wizard.
            cryptingStatusPage.BackgroundWorker = new EncryptingAndMailBackgroundWorker(wizardData);

            //set total page numbers
            wizardData.TotalPageNumbers = 5;

            //set page numbers
            wizardData.FileSelectionPageNumber = 1;
            wizardData.DestinationPageNumber = 2;
            wizardData.PasswordPageNumber = 3;
            wizardData.MailSettingsPageNumber = 4;
            wizardData.CryptStatusPageNumber = 5;

            //link up pages
            fileSelectorPage.Next = destinationPage;
            destinationPage.Next = passwordAndOptionsPage;
            passwordAndOptionsPage.Next = mailSettingsPage;
            mailSettingsPage.Next = cryptingStatusPage;

            destinationPage.Prev = fileSelectorPage;
            passwordAndOptionsPage.Prev = destinationPage;
            mailSettingsPage.Prev = passwordAndOptionsPage;
            cryptingStatusPage.Prev = mailSettingsPage;

            //create teh wizard
            var wizard = createWizard(fileSelectorPage, Globals.HelpIDPrefixEncryptMailWizard);
            parentWindow.Child = wizard;
            
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Builds the four-page decryption wizard. A non-null uri preselects the source file: the
        /// wizard then opens on the password page instead of file selection, while Prev from that
        /// page still leads back to file selection.
        /// </summary>
        public static void doDecryptDataWizard(Border parentWindow, IMainWindow mainWindow, Peru.Uri uri)
        {
            var wizardData = new DecryptionData(Globals.REG_DECRYPT_BASEKEY);
            wizardData.InitDefaultValues();

            //set some special bits in wizard data
            wizardData.PageMainTitle = Lang._("PrivacyProtector.Decryption.FileSelectorPage.MainTitle",
                                              "Decrypt data");
            wizardData.PageSubTitle = Lang._("PrivacyProtector.Decryption.FileSelectorPage.SubTitle",
                                             "Decrypt data");
            wizardData.FinishedSuccessCaption = Lang._("PrivacyProtector.Decryption.Finish.Caption",
                                              "Decryption finished.");
            wizardData.FinishedSuccessMessage = Lang._("PrivacyProtector.Decryption.Finish.Message",
                                                       "The decryption process was successfully finished.");
            string s = @"Wizard.TitlebarIcon.Decrypt";
            wizardData.TitlePageIcon = (ImageSource) Application.Current.Resources[s];
            wizardData.FileSelectionPageDescription = Lang._("PrivacyProtector.Decryption.FileSelectionPage.Description",
                                                             "Please choose files for the decryption...");
            wizardData.PasswordPageDescription =
                Lang._("PrivacyProtector.Decryption.PasswordAndOptionsPage.Description",
                       "Please enter a password for decryption.");
            wizardData.DecryptOptionsPageDescription =
                Lang._("PrivacyProtector.Decryption.DecryptOptionsPage.Description", "Decryption options");
            wizardData.CryptStatusPageDescription =
                Lang._("PrivacyProtector.Decryption.StatusPage.Description",
                       "Decrypting files...");

            wizardData.wizardMode = WizardBaseData.WizardMode.wm_DecryptFiles;

            //set total page numbers
            wizardData.TotalPageNumbers = 4;

            //set page numbers
            wizardData.FileSelectionPageNumber = 1;
            // Here the page numbers are assigned before the pages are built, while the other
            // runners assign them after building their pages.
            wizardData.PasswordPageNumber = 2;
            wizardData.DecryptOptionsPageNumber = 3;
            wizardData.CryptStatusPageNumber = 4;

            //create pages
            var fileSelectorPage = new EncryptedFileSelectionPage(wizardData);
            var passwordAndOptionsPage = new DecryptionPasswordPage(wizardData);
            var decryptionOptionsPage = new DecryptionOptionsPage(wizardData);
            var cryptingStatusPage = new CryptingStatusPage(wizardData);

            cryptingStatusPage.BackgroundWorker = new DecryptingBackgroundWorker(wizardData);

            //link up the pages
            fileSelectorPage.Next = passwordAndOptionsPage;
            passwordAndOptionsPage.Next = decryptionOptionsPage;
            decryptionOptionsPage.Next = cryptingStatusPage;

            cryptingStatusPage.Prev = decryptionOptionsPage;
            decryptionOptionsPage.Prev = passwordAndOptionsPage;
            passwordAndOptionsPage.Prev = fileSelectorPage;

            // createWizard runs first, so its abortable-page walk still starts at file selection;
            // only afterwards is CurrentPage moved, overriding the start page createWizard set.
            var wizard = createWizard(fileSelectorPage, Globals.HelpIDPrefixDecryptWizard);
            if (uri != null)
            {
                wizardData.SourceFileUri = uri;
                wizard.CurrentPage = passwordAndOptionsPage;
                // Switched on only in this preselected case, where the password page is the first
                // page shown.
                passwordAndOptionsPage.HandleEnterEventsOnLoading = true;
            }
            parentWindow.Child = wizard;
            
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /// <summary>
        /// Builds the two-page secure delete wizard: file selection followed by a
        /// DeleteFilesStatusPage, both sharing one DeleteFileData.
        /// </summary>
        public static void doDeleteFileWizard(Border parentWindow, IMainWindow mainWindow)
        {
            var wizardData = new DeleteFileData(Globals.REG_DELETEFILE_BASEKEY);
            wizardData.InitDefaultValues();

            //set some special bits in wizard data
            wizardData.WipeFilesBoxVisibility = Visibility.Visible;
            wizardData.RebootBoxVisibility = Visibility.Visible;
            wizardData.AllowCollectEncryptedFiles = true;

            wizardData.PageMainTitle = Lang._("PrivacyProtector.DeleteFiles.FileSelectorPage.MainTitle",
                                              "Delete data");
            wizardData.PageSubTitle = Lang._("PrivacyProtector.DeleteFiles.FileSelectorPage.SubTitle",
                                             "Securely delete data");
            wizardData.FinishedSuccessCaption = Lang._("PrivacyProtector.Delete.Finish.Caption",
                                              "Deleting of data completed.");
            wizardData.FinishedSuccessMessage = Lang._("PrivacyProtector.Delete.Finish.Message",
                                                       "The deletion process was successfully finished.");
            string s = @"Wizard.TitlebarIcon.Deletefiles";
            wizardData.TitlePageIcon = (ImageSource) Application.Current.Resources[s];


            // Two pages, numbered 1 and 2 in the same order as the single Next link below.
            wizardData.TotalPageNumbers = 2;

            //set page numbers
            wizardData.FileSelectionPageNumber = 1;
            wizardData.CryptStatusPageNumber = 2;

            // The no-files text uses a delete-specific key, NoFilesDelete instead of
            // NoFilesEncryption, while the caption key is the same as in the encryption runners.
            wizardData.NoFilesSelectedErrorText = Lang._("PrivacyProtector.FileSelectorPage.NoFilesDelete.Text",
                                                         "Please select at least one file or folder");
            wizardData.NoFilesSelectedErrorCaption = Lang._("PrivacyProtector.FileSelectorPage.NoFiles.Caption",
                                                            "No file selected");
            wizardData.FileSelectionPageDescription = Lang._(
                "PrivacyProtector.DeleteFiles.FileSelectionPage.Description", "Please select files and folders...");
            wizardData.CryptStatusPageDescription = Lang._("PrivacyProtector.DeleteFiles.StatusPage.Description",
                                                           "Deleting files...");


            var fileSelectorPage = new FileSelectorPage(wizardData);
            var cryptingStatusPage = new DeleteFilesStatusPage(wizardData);

            fileSelectorPage.Next = cryptingStatusPage;

            cryptingStatusPage.Prev = fileSelectorPage;
            
            var wizard = createWizard(fileSelectorPage, Globals.HelpIDPrefixDeleteWizard);
            parentWindow.Child = wizard;
            parentWindow.BeginStoryboard((Storyboard)MainWindow.Instance.Resources["wizardNextIn"]);
        }

        /** creates a password encryption disc wizard */

        public static void doCreatePwDisc(Border parentWindow)
        {
            // No wizard or data object is involved: the control is placed directly into the Border
            // and animated in the same way as the wizards.
            var createPwData = new CreatePasswordDiscWindow();

            parentWindow.Child = createPwData;
            parentWindow.BeginStoryboard((Storyboard) MainWindow.Instance.Resources["wizardNextIn"]);
        }

        #endregion

        #region clean system code

        public static void doCleanSystem(Border parentWindow, IMainWindow mainWindow)
        {
            // Like the other single views below, the system cleaner is shown without createWizard,
            // so no navigation control, help or abort wiring is set up for it.
            var SystemCleaner = new SystemCleanerPage();
            parentWindow.Child = SystemCleaner;

            parentWindow.BeginStoryboard((Storyboard) MainWindow.Instance.Resources["wizardNextIn"]);
        }

        #endregion

        #region debug code

        ///<summary>shows the password and options page on its own for checking its functionality</summary>
        public static void showDebugPage(Border parentWindow, IMainWindow mainWindow)
        {
            // Real EncryptionData is built with the encryption registry key and its defaults, but
            // no texts, page numbers or Next and Prev links are set, since the page is shown
            // outside any wizard.
            var egalData = new EncryptionData(Globals.REG_ENCRYPT_BASEKEY);
            egalData.InitDefaultValues();

            //create pages
            var cryptingStatusPage = new PasswordAndOptionsPage(egalData);

            parentWindow.Child = cryptingStatusPage;
            parentWindow.BeginStoryboard((Storyboard) MainWindow.Instance.Resources["wizardNextIn"]);
        }

        #endregion

        #region startpage

        public static void showStartPage(Border parentWindow, IMainWindow mainWindow)
        {
            // The start page is the only view here placed without the wizardNextIn storyboard, so
            // it appears without the entry animation.
            var start = new StartPage();
            parentWindow.Child = start;
        }

        #endregion

        #region support page

        public static void doServicePage(Border parentWindow, IMainWindow mainWindow)
        {
            // A new service page is created on each call and replaces the Border's Child, then
            // animated in like the other views.
            var servicePage = new ServicePage();
            parentWindow.Child = servicePage;

            parentWindow.BeginStoryboard((Storyboard) MainWindow.Instance.Resources["wizardNextIn"]);
        }

        #endregion

        #region settings page

        public static void doSettingsPage(Border parentWindow, IMainWindow mainWindow)
        {
            // Same pattern as the service page: a fresh instance per call, replacing the current
            // view before the entry animation.
            var settingsPage = new SettingsPage();
            parentWindow.Child = settingsPage;

            parentWindow.BeginStoryboard((Storyboard) MainWindow.Instance.Resources["wizardNextIn"]);
        }

        #endregion
    }
}
