/*
 * Runs the application's single main window. It restores and saves window placement through PPApp
 * settings, routes menu and startup commands to the wizard runners, and shows custom message boxes
 * over a blurred, darkened layout. It also drives the trial "buy now" bar, in-app notification
 * badges and problem reports. Setting loads and stores go through PPApp.Instance.
 * LogoImageTopLeft.IsEnabled is the shared busy flag: DisableMainMenu clears it, EnableMainMenu
 * sets it, and Window_Closing refuses to close while it is false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;
using System.Windows.Shapes;
using Ash_Lang2.Interop;
using Common;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using Common.Logging.Classes;
using PrivacyProtector.wizard.classes;
using WinForms = System.Windows.Forms;

namespace PrivacyProtector {
	public partial class MainWindow : Window, IMainWindow {
		/// <summary>
		/// Set in the constructor before InitializeComponent, so Instance is already non-null while
		/// the XAML content is being built; the finalizer clears it again.
		/// </summary>
		private static MainWindow g_MainWindow;
		public static MainWindow Instance {
			get { return g_MainWindow; }
		}
		private bool m_bShownHandled;
		private GridLength m_LastFirstRowLength = new GridLength(0.50, GridUnitType.Star);
		private GridLength m_LastFirstColumnLength = new GridLength(0.50, GridUnitType.Star);
		private WindowInteropHelper m_ashInetWindowInteropHelper;
		private readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		private Random m_SeedRandomizer = new Random();
		private string m_sInformationTranslationStringNoSelection;
		private string m_sInformationTranslationStringSingle;
		private string m_sInformationTranslationString;

		/// <summary>
		/// Construction time in 100 ns ticks, read by Window_Closing to defer a close requested
		/// within the first 1,000,000 ticks (0.1 s).
		/// </summary>
		private long m_StartTimeTicks;

		public MainWindow() {
			m_StartTimeTicks = DateTime.Now.Ticks;

			// Menu data is created before InitializeComponent, so getBindingFromCommand finds it
			// even when called during component initialization.
			m_MenuItemData = new MenuItemData();
			m_MenuItemData.Init();

			m_Statisticsmanager = new wizard.classes.StatisticsManager();

			g_MainWindow = this;

			InitializeComponent();

			initializeInformationString();
			Ash_Lang2.AshLangManager.LanguageChanged += AshLangManager_LanguageChanged;

			Loaded += MainWindow_Loaded;
			Title = Codeman.ApplicationName;

			wizard.classes.AshInetHelper.OnAshInetLicenseChange += AshInetHelper_OnAshInetLicenseChange;
		}

		/// <summary>
		/// Fired when the license state changes, so the bar's visibility, text and arrow follow
		/// trial status without restarting.
		/// </summary>
		private void AshInetHelper_OnAshInetLicenseChange() {
			updateBuyNowBar();
		}

		~MainWindow() {
			g_MainWindow = null;
		}

		private UsbManager usbManager = null;

		/// <summary>
		/// Creates the manager at most once; repeated calls keep the existing instance, which
		/// GetUsbmanger returns (null until Window_Initialized runs this).
		/// </summary>
		private void StartUsbmanager() {
			if(usbManager == null) {
				usbManager = new UsbManager();
			}
		}

		/// <summary>
		/// Loads the three folder-information templates with their %ITEMS% and %SELECTED%
		/// placeholders; they are reloaded on each language change so they follow the current
		/// language.
		/// </summary>
		private void initializeInformationString() {
			m_sInformationTranslationString = Lang._("PrivacyProtector.MainWindow.InformationLabel", "Files in folder %ITEMS% / %SELECTED% files selected");
			m_sInformationTranslationStringSingle = Lang._("PrivacyProtector.MainWindow.InformationLabel.Single", "Files in folder %ITEMS% / one file selected");
			m_sInformationTranslationStringNoSelection = Lang._("PrivacyProtector.MainWindow.InformationLabel.NoSelection", "Files in folder %ITEMS% / no files selected");
		}

		/// <summary>
		/// Refreshes language-dependent text, persists the new language's full id under
		/// REG_CURRENT_LANGUAGE, and rebuilds the trial label (which only produces text while in
		/// trial).
		/// </summary>
		private void AshLangManager_LanguageChanged(object sender, EventArgs e) {
			initializeInformationString();
			StoreString(Globals.REG_CURRENT_LANGUAGE, Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
			updateBuyNowLabelText();
		}

		private MenuItemData m_MenuItemData;
		private WinForms.Timer m_RecloseTimer;
		private wizard.classes.StatisticsManager m_Statisticsmanager;


		public wizard.classes.StatisticsManager GetStatisticsManager()
		{
			return m_Statisticsmanager;
		}
		/// <summary>
		/// Returns null until the menu data exists; otherwise the menu data resolves the binding
		/// for the command.
		/// </summary>
		public Binding getBindingFromCommand( MainCommands command ) {
			if(m_MenuItemData == null) {
				return null;
			}
			return m_MenuItemData.getBindingFromCommand( command );
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e) {

			// Above 96 DPI the minimum size scales with the monitor: at 144 DPI, MinHeight = 6.25
			// * 144 = 900 and MinWidth = 64/6 * 144 = 1536.
			double monitorDpi = Peru.SystemInformation.GetMontiorDPI(0); //Primary Screen has ID  = 0
			if(monitorDpi > 96) {
				PPMainWindow.MinHeight = 6.25 * monitorDpi;
				PPMainWindow.MinWidth = (64.0/6.0) * monitorDpi;
			}

			LayoutRoot.Effect = null;
			MainMenuGrid.Effect = null;


			string sOpenFileName = ( ( App )Application.Current ).GetOpenFileCommand();
			// A file passed on the command line takes priority over any startup command;
			// surrounding quotes are stripped, and the decrypt wizard opens only if the file
			// exists.
			if(sOpenFileName.Length > 0) {
				sOpenFileName = sOpenFileName.TrimStart( '"' );
				sOpenFileName = sOpenFileName.TrimEnd( '"' );
				Peru.Uri realzUri = Peru.Pathes.NativePathToUri( sOpenFileName );
				if(Peru.System.FileExists( realzUri )) {
					HandleDecryptionWizard( realzUri );
				}
			} else {
				// Weekly scan start: the checkbox decides whether the weekly task is removed or
				// registered again; Yes runs the system clean, while No or a dismissed dialog
				// shuts down with exit code -1.
				if(( ( App )Application.Current ).StartupCommand.Equals( MainCommands.main_weeklySecurityScan )) {
					string messageTitle = Lang._( "PrivacyProtector.MainWindow.WeeklySecurityScan.Caption", "Reminder of the system scan" );
					string messageText = Lang._( "PrivacyProtector.MainWindow.WeeklySecurityScan.Message", "The last system scan was done some time ago. Would you like to run the system scan now to prevent privacy violations?" );

					var messageBoxButtons = new List<PrivacyProtectorMessageBox.MessageBoxButton>();
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Yes );
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.No );

					var messageBox = new PrivacyProtectorMessageBox() {
						Caption = messageTitle, Message = messageText,
						Icon = PrivacyProtectorMessageBox.MessageBoxIcon.Question,
						Buttons = messageBoxButtons,
						CheckBoxContent = Lang._( "PrivacyProtector.MainWindow.WeeklySecurityScan.Checkbox", "Don't schedule the scan again" ),
						CheckBoxIsChecked = false
					};
					messageBox.CenterOnParent( this );
					if(messageBox.ShowModal( this )) {
						if(messageBox.CheckBoxIsChecked) {
							PPApp.Instance.RemoveWeeklyTask();
						} else {
							PPApp.Instance.RegisterWeeklyTask();
						}
						if(PrivacyProtectorMessageBox.MessageBoxButton.Yes.Equals( messageBox.ButtonClicked )) {
							HandleMainCommand( MainCommands.menu_cleansystem );
						} else {
							Application.Current.Shutdown( -1 );
						}
					} else {
						Application.Current.Shutdown( -1 );
					}
					// Returns early, so this path skips the updateBuyNowBar call at the end.
					return;
				} else {
					MainCommands mainCommand = ( ( App )Application.Current ).StartupCommand;
					if(!MainCommands.none.Equals( mainCommand )) {
						HandleMainCommand( mainCommand );
					}
				}
			}
			updateBuyNowBar();
		}

		/// <summary>
		/// Rebuilds the label from scratch; outside trial it stays empty.
		/// </summary>
		private void updateBuyNowLabelText() {
			BuyNowDaysLeftLabel.Children.Clear();

			if(wizard.classes.AshInetHelper.IsTrial()) {
				int iDaysLeft = wizard.classes.AshInetHelper.GetTrialDaysLeft();
				string sBuyNowDaysLeftLabelText;

				if(iDaysLeft <= 0) {
					sBuyNowDaysLeftLabelText = Lang._( "MainWindow.BuyNowBar.Trial.Expired", "Your trial period has expired." );
				} else
				if(iDaysLeft == 1) {
					sBuyNowDaysLeftLabelText = Lang._( "MainWindow.BuyNowBar.Tiral.DayLeft", "Only *one day* left of your trial period." );
				} else {
					sBuyNowDaysLeftLabelText = Lang._( "MainWindow.BuyNowBar.Trial.DaysLeft", "*%DAYS% days* left of your trial period." ).Replace( "%DAYS%", iDaysLeft.ToString() );
				}

				// Text between '*' pairs is shown bold. For "*3 days* left of your trial period."
				// the split gives "", "3 days", " left of…": the empty first part is skipped but
				// still toggles the flag, so "3 days" is bold and the rest normal.
				string[] sTextLines = sBuyNowDaysLeftLabelText.Split( '*' );
				bool bShowBold = false;
				foreach(string sText in sTextLines) {
					if(!string.IsNullOrEmpty( sText )) {
						TextBlock textBlock = new TextBlock();
						textBlock.Text = sText;
						if(bShowBold) {
							textBlock.Style = ( Style )Application.Current.Resources["BuyNowBarHighlightedTextStyle"];
						} else {
							textBlock.Style = ( Style )Application.Current.Resources["BuyNowBarNormalTextStyle"];
						}
						BuyNowDaysLeftLabel.Children.Add( textBlock );
					}
					bShowBold = !bShowBold;
				}
			}
		}

		/// <summary>
		/// The bar is shown only for a trial that is not VNR; the arrow appears only when exactly
		/// zero trial days remain.
		/// </summary>
		private void updateBuyNowBar() {
			if(wizard.classes.AshInetHelper.IsTrial() && !wizard.classes.AshInetHelper.IsVNR()) {
				BottomBuyNowBar.Visibility = Visibility.Visible;
				updateBuyNowLabelText();
				lineArrow.Visibility = wizard.classes.AshInetHelper.GetTrialDaysLeft() == 0 ? Visibility.Visible : Visibility.Collapsed;
			} else {
				BottomBuyNowBar.Visibility = Visibility.Collapsed;
			}
		}

		private void MainWindow_Completed(object sender, EventArgs e) {
		}

		/// <summary>
		/// Restores the saved placement, using the primary working area's top-left, 1024x768 and
		/// maximized as defaults. Any exception is swallowed, so the window keeps its XAML size and
		/// position.
		/// </summary>
		private void Window_Initialized(object sender, EventArgs e) {
			try {
				StartUsbmanager();

				int nX = PPApp.Instance.LoadInt( Globals.REG_WINDOW_RECT_X, WinForms.Screen.PrimaryScreen.WorkingArea.Left );
				int nY = PPApp.Instance.LoadInt( Globals.REG_WINDOW_RECT_Y, WinForms.Screen.PrimaryScreen.WorkingArea.Top );
				int nWidth = PPApp.Instance.LoadInt( Globals.REG_WINDOW_RECT_WIDTH, ( int )1024 );
				int nHeight = PPApp.Instance.LoadInt( Globals.REG_WINDOW_RECT_HEIGHT, ( int )768 );
				bool bMaximized = PPApp.Instance.LoadInt( Globals.REG_WINDOW_MAXIMIZED, ( int )1 ) != 0;

				correctWindowCoordinates( ref nX, ref nY, ref nWidth, ref nHeight );

				Left = nX;
				Top = nY;
				Width = nWidth;
				Height = nHeight;
				if(bMaximized)
					WindowState = WindowState.Maximized;
			} catch(Exception) {
			}
		}

		/// <summary>
		/// Uses the first screen whose full bounds contain the saved top-left corner and shrinks
		/// the size to end inside that screen's working area. Example: x = 1800 on a working area
		/// ending at 1920 with width 1024 gives width 120.
		/// </summary>
		private void correctWindowCoordinates( ref int nX, ref int nY, ref int nWidth, ref int nHeight ) {
			foreach(WinForms.Screen screen in WinForms.Screen.AllScreens) {
				System.Drawing.Rectangle monitorRect = screen.Bounds;
				if(monitorRect.Contains( nX, nY )) {

					nWidth = Math.Min( nWidth, screen.WorkingArea.Right - nX );
					nHeight = Math.Min( nHeight, screen.WorkingArea.Bottom - nY );
					return;
				}
			}

			// No screen contains the corner (for example a disconnected monitor), so placement
			// falls back to the primary working area at 1024x768.
			nX = WinForms.Screen.PrimaryScreen.WorkingArea.Left;
			nY = WinForms.Screen.PrimaryScreen.WorkingArea.Top;
			nWidth = 1024;
			nHeight = 768;
		}

		/// <summary>
		/// Created on first use; SendReport fills the same field, so both share one helper for this
		/// window.
		/// </summary>
		public WindowInteropHelper AshInetInteropWindow {
			get {
				if(m_ashInetWindowInteropHelper == null) {
					m_ashInetWindowInteropHelper = new WindowInteropHelper( this );
				}
				return m_ashInetWindowInteropHelper;
			}
		}

		public List<Ash_Inet.Ash_Inet2.InAppMessageType> NotificationList { get; set; }

		public toolMenu ToolMenu {
			get { return mainToolMenu; }
		}

		/// <summary>
		/// Converts WPF button and icon enums to their WinForms counterparts and shows the custom
		/// box through the WinForms overload. Values without a listed case throw
		/// ArgumentOutOfRangeException, as does a result other than None, OK, Cancel, Yes or No.
		/// </summary>
		public MessageBoxResult ShowMessage( string sText,
			string sCaption,
			MessageBoxButton buttons,
			MessageBoxImage icon ) {

			WinForms.MessageBoxButtons realzButtons;
			switch(buttons) {
				case MessageBoxButton.OK:
					realzButtons = WinForms.MessageBoxButtons.OK;
					break;
				case MessageBoxButton.OKCancel:
					realzButtons = WinForms.MessageBoxButtons.OKCancel;
					break;
				case MessageBoxButton.YesNoCancel:
					realzButtons = WinForms.MessageBoxButtons.YesNoCancel;
					break;
				case MessageBoxButton.YesNo:
					realzButtons = WinForms.MessageBoxButtons.YesNo;
					break;
				default:
					throw new ArgumentOutOfRangeException( "buttons", buttons, null );
			}

			WinForms.MessageBoxIcon realzIcon;
			switch(icon) {
				case MessageBoxImage.None:
					realzIcon = WinForms.MessageBoxIcon.None;
					break;
				case MessageBoxImage.Hand:
					realzIcon = WinForms.MessageBoxIcon.Hand;
					break;
				case MessageBoxImage.Question:
					realzIcon = WinForms.MessageBoxIcon.Question;
					break;
				case MessageBoxImage.Exclamation:
					realzIcon = WinForms.MessageBoxIcon.Exclamation;
					break;
				case MessageBoxImage.Asterisk:
					realzIcon = WinForms.MessageBoxIcon.Asterisk;
					break;
				default:
					throw new ArgumentOutOfRangeException( "icon", icon, null );
			}

			WinForms.DialogResult result = ShowMessage( sText, sCaption, realzButtons, realzIcon );
			switch(result) {
				case WinForms.DialogResult.None:
					return MessageBoxResult.None;
				case WinForms.DialogResult.OK:
					return MessageBoxResult.OK;
				case WinForms.DialogResult.Cancel:
					return MessageBoxResult.Cancel;
				case WinForms.DialogResult.Yes:
					return MessageBoxResult.Yes;
				case WinForms.DialogResult.No:
					return MessageBoxResult.No;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Shows the custom modal box, optionally offering to open Folder. It maps WinForms buttons
		/// to the box's button list and icons to the box's icons (None and Asterisk both become
		/// Information), then maps the clicked button back to a DialogResult.
		/// </summary>
		public WinForms.DialogResult ShowMessageOpenFolder( string sText,
			string sCaption,
			Peru.Uri Folder,
			WinForms.MessageBoxButtons buttons,
			WinForms.MessageBoxIcon icon ) {

			var messageBoxButtons = new List<PrivacyProtectorMessageBox.MessageBoxButton>();

			switch(buttons) {
				case WinForms.MessageBoxButtons.OK:
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Ok );
					break;
				case WinForms.MessageBoxButtons.OKCancel:
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Ok );
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Cancel );
					break;
				case WinForms.MessageBoxButtons.AbortRetryIgnore:
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Abort );
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Retry );
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Ignore );
					break;
				case WinForms.MessageBoxButtons.YesNoCancel:
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Yes );
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.No );
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Cancel );
					break;
				case WinForms.MessageBoxButtons.YesNo:
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Yes );
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.No );
					break;
				case WinForms.MessageBoxButtons.RetryCancel:
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Retry );
					messageBoxButtons.Add( PrivacyProtectorMessageBox.MessageBoxButton.Cancel );
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			PrivacyProtectorMessageBox.MessageBoxIcon realIcon;
			switch(icon) {
				case WinForms.MessageBoxIcon.None:
					realIcon = PrivacyProtectorMessageBox.MessageBoxIcon.Information;
					break;
				case WinForms.MessageBoxIcon.Hand:
					realIcon = PrivacyProtectorMessageBox.MessageBoxIcon.Error;
					break;
				case WinForms.MessageBoxIcon.Question:
					realIcon = PrivacyProtectorMessageBox.MessageBoxIcon.Question;
					break;
				case WinForms.MessageBoxIcon.Exclamation:
					realIcon = PrivacyProtectorMessageBox.MessageBoxIcon.Warning;
					break;
				case WinForms.MessageBoxIcon.Asterisk:
					realIcon = PrivacyProtectorMessageBox.MessageBoxIcon.Information;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			log.Info( "Showing messagebox: " + sCaption + " / " + sText );

			var msgDlg = new PrivacyProtectorMessageBox() {
				OpenFolderUri = Folder,
				Icon = realIcon,
				Buttons = messageBoxButtons,
				Caption = sCaption, Message = sText
			};

			//Blur MainWindow and overlay with darkenRect
			LayoutRoot.Effect = new BlurEffect();
			// Blurs and darkens the main layout only while the dialog is open; both effects are
			// removed after ShowDialog returns.
			showDarkenRect();
			
			msgDlg.CenterOnParent( Instance );
			msgDlg.ShowDialog( Instance );

			hideDarkenRect();
			LayoutRoot.Effect = null;
			
			log.Info( "Showing messagebox result: " + msgDlg.ButtonClicked );
			switch(msgDlg.ButtonClicked) {
				case PrivacyProtectorMessageBox.MessageBoxButton.Ok:
					return WinForms.DialogResult.OK;
				case PrivacyProtectorMessageBox.MessageBoxButton.Cancel:
					return WinForms.DialogResult.Cancel;
				case PrivacyProtectorMessageBox.MessageBoxButton.Retry:
					return WinForms.DialogResult.Retry;
				case PrivacyProtectorMessageBox.MessageBoxButton.Abort:
					return WinForms.DialogResult.Abort;
				case PrivacyProtectorMessageBox.MessageBoxButton.Ignore:
					return WinForms.DialogResult.Ignore;
				case PrivacyProtectorMessageBox.MessageBoxButton.Yes:
					return WinForms.DialogResult.Yes;
				case PrivacyProtectorMessageBox.MessageBoxButton.No:
					return WinForms.DialogResult.No;
				// Continue has no DialogResult of its own here and is reported as Retry.
				case PrivacyProtectorMessageBox.MessageBoxButton.Continue:
					return WinForms.DialogResult.Retry;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Plays the hide animation and removes the blur; pairs with showDarkenRect.
		/// </summary>
		public void hideDarkenRect() {
			BeginStoryboard( ( Storyboard )Resources["hideDarkenRect"] );
			LayoutRoot.Effect = null;
		}

		public void showDarkenRect() {
			LayoutRoot.Effect = new BlurEffect();
			BeginStoryboard( ( Storyboard )Resources["showDarkenRect"] );
		}

		/// <summary>
		/// Can be called from a worker thread because it goes through ShowThreadedMessage; only a
		/// Yes answer counts as cancel.
		/// </summary>
		public bool AskForCancel() {
			string sMessage = Lang._( "AbortQuestion.Text", "Do you really want to cancel the current process?" );
			string sCaption = Lang._( "AbortQuestion.Caption", "Cancel process" );
			WinForms.DialogResult nResult = ShowThreadedMessage( sMessage, sCaption, WinForms.MessageBoxButtons.YesNo, WinForms.MessageBoxIcon.Question );
			return nResult == WinForms.DialogResult.Yes;
		}

		/// <summary>
		/// Dispatcher.Invoke runs the dialog on the UI thread and blocks the calling thread until
		/// it closes. The OK initial value is overwritten by the dialog's result.
		/// </summary>
		public WinForms.DialogResult ShowThreadedMessage( string sText,
			string sCaption,
			WinForms.MessageBoxButtons buttons,
			WinForms.MessageBoxIcon icon ) {

			WinForms.DialogResult result = WinForms.DialogResult.OK;
			this.Dispatcher.Invoke( ( Action )( () => {
				result = Instance.ShowMessage( sText, sCaption, buttons, icon );
			} ) );
			return result;
		}

		public WinForms.DialogResult ShowMessage( string sText,
			string sCaption,
			WinForms.MessageBoxButtons buttons,
			WinForms.MessageBoxIcon icon ) {

			return ShowMessageOpenFolder( sText, sCaption, null, buttons, icon );
		}

		/// <summary>
		/// Splits an MFC-style flag word: the low nibble is the button set and the rest is the
		/// icon. Example: 0x24 gives buttons 4 (YesNo) and icon 0x20 (Question); the result returns
		/// as the DialogResult's int value, e.g. 6 for Yes.
		/// </summary>
		public int ShowMfcMessage( int nButtonType, string sText, string sCaption ) {
			int actual = nButtonType & (int)0xF;
			var buttons = ( WinForms.MessageBoxButtons )actual;
			var icon = ( WinForms.MessageBoxIcon )( nButtonType - actual );

			return ( int )ShowMessage( sText, sCaption, buttons, icon );
		}

		/// <summary>
		/// Forces a full collection and blocks until pending finalizers have run.
		/// </summary>
		private void HandleGCCollect() {
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Registers a named routed command for the gesture on this window; all shortcuts share
		/// ShortCutsExecuted.
		/// </summary>
		private void AddShortCut( KeyGesture Gesture, string sName ) {
			RoutedCommand Command = new RoutedCommand( sName, typeof( MainWindow ) );
			Command.InputGestures.Add( Gesture );
			CommandBinding Binding = new CommandBinding( Command, ShortCutsExecuted );
			CommandBindings.Add( Binding );
		}



		/// <summary>
		/// Starts in the folder last stored under sStartFolderId if it still exists. On OK it
		/// stores the chosen file's parent folder for next time. Returns "" when the dialog is
		/// cancelled.
		/// </summary>
		public string HandleSelectFile(string sFileType, string sStartFolderId) {
			string sStartFolder = PPApp.Instance.LoadString(sStartFolderId, "");
			string sFile = "";

			WinForms.OpenFileDialog dlg = new WinForms.OpenFileDialog();
			dlg.Filter = sFileType;
			
			if (Peru.System.FolderExists(Peru.Pathes.NativePathToUri(sStartFolder))) {
				dlg.InitialDirectory = sStartFolder;
			}
			dlg.Multiselect = false;
			dlg.CheckFileExists = true;

			if (dlg.ShowDialog() == WinForms.DialogResult.OK) {
				sFile = dlg.FileName;

				sStartFolder = dlg.FileName;
				Peru.Uri InitFolder = Peru.Pathes.NativePathToUri(sStartFolder);
				sStartFolder = Peru.Pathes.UriToNativePath(InitFolder.ParentFolderURI);

				PPApp.Instance.StoreString(sStartFolderId, sStartFolder);
			}
			dlg.Dispose();

			return sFile;
		}

		/// <summary>
		/// Registers F1 help and reads the first-start flag before building controls. It
		/// initializes the native GUI layer, treating versions below Stable as pre-release. On
		/// first start it adds the context menu entry and weekly task, then offers to send a report
		/// for crash logs from a previous run.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
			AddShortCut( new KeyGesture( Key.F1 ), "F1" );

			// A nonzero "debuglog" setting changes the native log manager's minimum level to
			// Error.
			if(LoadInt("debuglog", 0) != 0) {
				Peru.LogManager.Instance.MinLogLevel = Peru.Log.LogLevel.Error;
			}

			bool bisFirstStart = CheckFirstStart();
			CreateControls();

			PPApp.Instance.Init_GUI( Codeman.ApplicationName, Codeman.ProductNumber, Codeman.UpdateVersionShort, Codeman.VersionState < Codeman.VersionStates.Stable, Codeman.WindowsRegistryKey, Ash_Lang2.AshLangManager.CurrentLanguage.FullID );

			if(bisFirstStart) {
				UpdateContextMenu();
				PPApp.Instance.RegisterWeeklyTask();
			}

			try {
				if(( ( App )Application.Current ).HasCrashLogs()) {
					string sMessage = Lang._( "PrivacyProtector.Crash.Text",
						"%APPNAME% had a problem and crashed during the last session.\n\nTo help us diagnose and fix the problem, you can send us a crash report.\n\nDo you want to send a problem report now?" );
					sMessage = sMessage.Replace( "%APPNAME%", Codeman.ApplicationName );

					if(ShowMessage( sMessage,
						Lang._("PrivacyProtector.Crash.Caption", "Crash detected"),
						WinForms.MessageBoxButtons.YesNo,
						WinForms.MessageBoxIcon.Error ) == WinForms.DialogResult.Yes) {
						// Crash logs are cleaned up after the question whether or not the user
						// sent the report; any failure here is swallowed so startup continues.
						SendReport("crash detected after restart", "Crash Report %APPNAME%", false);
					}
					( ( App )Application.Current ).CleanupLastCrashes();
				}
			} catch(Exception) {
			}
		}

		/// <summary>
		/// Clears previously attached files first. When forced it attaches all logs and crashes;
		/// otherwise it attaches the current log plus crashes, and only if crash logs exist. The
		/// send needs a real window handle, which EnsureHandle creates if it does not exist yet.
		/// </summary>
		private void SendReport(string sThoughts, string sSpecialTitle, bool bForceAllFiles)
		{
			Ash_Inet.Ash_Inet2.ainet_ProblemReportClearFiles();

			if (bForceAllFiles || ((App)Application.Current).HasCrashLogs())
			{
				string[] sLogfiles;
				if (bForceAllFiles)
				{
					sLogfiles = ((App)Application.Current).GetLogFileList_AllLogsAndAllCrashes();
				}
				else
				{
					sLogfiles = ((App)Application.Current).GetLogFileList_ActualLogAndAllCrashes();
				}

				foreach (string sLogfile in sLogfiles)
				{
					Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(sLogfile);
				}
			}

			if (m_ashInetWindowInteropHelper == null)
			{
				m_ashInetWindowInteropHelper = new WindowInteropHelper(this);
			}

			IntPtr hWnd = m_ashInetWindowInteropHelper.EnsureHandle();

			Ash_Inet.Ash_Inet2.ainet_ProblemReportSend(hWnd);
		}

		private void HandleUpdateEnable() {
			m_MenuItemData.UpdateEnable();
		}

		private void UpdateContextMenu() {
			string sMenuText = Lang._( "PrivacyProtector.ContextMenu.Text", "Open with %APPNAME%" );
			sMenuText = sMenuText.Replace( "%APPNAME%", Codeman.ApplicationName );
			PPApp.Instance.UpdateContextMenuEntries( sMenuText );
		}


		/// <summary>
		/// Reads with a default of 1, then writes 0, so only the first call against fresh settings
		/// returns true.
		/// </summary>
		private bool CheckFirstStart() {
			bool bisFistStart = LoadInt( Globals.REG_FIRSTSTART, 1 ) != 0;
			StoreInt( Globals.REG_FIRSTSTART, 0 );
			return bisFistStart;
		}

		/// <summary>
		/// Returns null when no resource with that key is found from this window's scope.
		/// </summary>
		public object loadResource(string sResourceName) {
			object ret = null;

			ret = TryFindResource( sResourceName );
			
			return ret;
		}

		public void StoreString( string sName, string sValue ) {
			// Im settingsmanager
            PPApp.Instance.StoreString(sName, sValue);
		}

		public string LoadString( string sName, string sDefault ) {
			// Im settingsmanager
			return PPApp.Instance.LoadString(sName, sDefault);
		}

		/// <summary>
		/// Null counts as false, so both store 0.
		/// </summary>
		public void StoreBool( string sName, bool? bValue ) {
			StoreInt( sName, bValue == true ? 1 : 0 );
		}

		public void StoreInt( string sName, int nValue ) {
            // Im settingsmanager
            PPApp.Instance.StoreInt(sName, nValue);
		}

		public bool LoadBool( string sName, bool bDefault ) {
			int nResult = PPApp.Instance.LoadInt(sName, bDefault ? 1 : 0);
			return nResult != 0;
		}

		public int LoadInt( string sName, int nDefault ) {
			return PPApp.Instance.LoadInt(sName, nDefault);
		}
		public void StoreSystemString( string sName, string sValue ) {
			// Im SettingsManager
            PPApp.Instance.StoreSystemString(sName, sValue);
		}

		public string LoadSystemString( string sName, string sDefault ) {
			// Im SettingsManager
			return PPApp.Instance.LoadSystemString(sName, sDefault);
		}



		private void InitMainMenu() {
		}
		private void CloseApp() {
			log.Info( "Calling close..." );
			Close();
		}

		public void ShowHelp(string sHelpTopic)
		{
			PPApp.Instance.ShowHelp(Ash_Lang2.AshLangManager.CurrentLanguage.FullID, sHelpTopic);
		}
		/// <summary>
		/// Deferred with BeginInvoke until after the first render. The m_bShownHandled flag makes
		/// the body run once even if the event is raised again.
		/// </summary>
		private void Window_ContentRendered(object sender, EventArgs e) {
			Dispatcher.BeginInvoke( ( Action )( () => {
				if(!m_bShownHandled) {
					m_bShownHandled = true;
					PPApp.Instance.OnWindowShown( this );

					var count = Ash_Inet.AshInetManager.GetInAppMessageCount();
		    		// The list is built from the native count before the extra free-menu
		    		// notification is added, so it holds only real in-app messages.
		    		NotificationList = createInAppMessageList(count);
					
					if(!wizard.classes.AshInetHelper.IsVNR() &&
						wizard.classes.AshInetHelper.GetVersionFeatures() != wizard.classes.AshInetHelper.VersionFeatures.FULL) {
						count++;	//one extra notification for the free menu item

						int menuId = 20;	// MENUID_OTHER_FREE

						IntPtr pResult;
						pResult = Ash_Inet.Ash_Inet2.ainet_GetMenuItemsTextByMenuID(menuId);
						Marshal.PtrToStringUni(pResult);
					}

					// Each pending message raises the service menu badge by one, including the
					// extra one for non-full, non-VNR versions.
					for(int i = 0; i < count; ++i) {
						mainToolMenu.IncNotification( "toolMenu_Service" );
					}

					// Checks need a window handle; EnsureHandle provides one from the shared
					// interop helper.
					Ash_Inet.AshInetManager.StartAllChecks( AshInetInteropWindow.EnsureHandle() );
					InitMainMenu();
				}

			} ) );
		}

		private List<Ash_Inet.Ash_Inet2.InAppMessageType> createInAppMessageList(int count) {
			List<Ash_Inet.Ash_Inet2.InAppMessageType> list = new List<Ash_Inet.Ash_Inet2.InAppMessageType>();
			for(int i = 0; i < count; ++i) {
				list.Add( Ash_Inet.AshInetManager.GetInAppMessageType( i ) );
			}
			return list;
		}

		/// <summary>
		/// One timer is reused. Its tick stops it and calls Close again, which re-enters
		/// Window_Closing after the startup interval has passed.
		/// </summary>
		private void StartCloseTimer( int nIntervall ) {
			if(m_RecloseTimer == null) {
				m_RecloseTimer = new System.Windows.Forms.Timer();
				m_RecloseTimer.Tick += ( s, e ) => {
					m_RecloseTimer.Stop();
					Close();
				};
			}

			m_RecloseTimer.Interval = nIntervall;
			m_RecloseTimer.Start();
		}

		private void Window_Closing(object sender, CancelEventArgs eArgs) {
			//cancel close if any background task is running.
			if(!LogoImageTopLeft.IsEnabled) {
				string sDisabledMessage = Lang._( "PrivacyProtector.Processrunning.Text",
					"You can not quit the application as long as a background process is running." );
				string sDisabledTitle = Lang._( "PrivacyProtector.Processrunning.Caption", "A background process is running" );

				ShowMessage( sDisabledMessage, sDisabledTitle, MessageBoxButton.OK,
					MessageBoxImage.Information );

				eArgs.Cancel = true;
				return;
			}


			// Ticks are 100 ns each, so 1000*1000 ticks is 0.1 s. A close that early is cancelled
			// and retried by a timer one second later.
			if(DateTime.Now.Ticks - m_StartTimeTicks < 1000*1000) {
				StartCloseTimer( 1000 );
				eArgs.Cancel = true;
				return;
			}

			log.Info( "Program closing... " );

			//Save window position
			PPApp.Instance.StoreInt( Globals.REG_WINDOW_RECT_X, ( int )Left );
			PPApp.Instance.StoreInt( Globals.REG_WINDOW_RECT_Y, ( int )Top );
			PPApp.Instance.StoreInt( Globals.REG_WINDOW_RECT_WIDTH, ( int )ActualWidth );
			PPApp.Instance.StoreInt( Globals.REG_WINDOW_RECT_HEIGHT, ( int )ActualHeight );
			bool bMaximized = ( WindowState == WindowState.Maximized );
			PPApp.Instance.StoreInt( Globals.REG_WINDOW_MAXIMIZED, ( bMaximized ? 1 : 0 ) );

		}

		/// <summary>
		/// Opens the start page, which also enables the main menu.
		/// </summary>
		private void CreateControls() {
			// setup menu
			// all are prepared to show this content

			HandleMainCommand( MainCommands.menu_startpage );
		}
	
		public void HandleCloseWizard() {
			HandleMainCommand( MainCommands.menu_startpage );
		}

		private void HandleDeleteFileWizard() {
			wizard.classes.WizardRunners.doDeleteFileWizard( toolWindowParent, this );
		}

		private void HandleDecryptionWizard(Peru.Uri uri) {
			wizard.classes.WizardRunners.doDecryptDataWizard( toolWindowParent, this, uri);
		}

		private void HandleEncryptionWizard() {
			wizard.classes.WizardRunners.doEncryptDataWizard( toolWindowParent, this);
		}
		private void HandleEncryptionToDiscWizard() {
			wizard.classes.WizardRunners.doEncryptDataToDiscWizard( toolWindowParent, this );
		}
		private void HandleEncryptionAndMailWizard() {
			wizard.classes.WizardRunners.doEncryptDataToMailWizard( toolWindowParent, this );
		}

		public UsbManager GetUsbmanger() {
			return usbManager;
		}

		private void HandleCreatePwDisc() {
			wizard.classes.WizardRunners.doCreatePwDisc( toolWindowParent );
		}

		private void HandleCleanSystem() {
			wizard.classes.WizardRunners.doCleanSystem( toolWindowParent, this );
		}

		private void HandleShowServicePage() {
			wizard.classes.WizardRunners.doServicePage( toolWindowParent, this );
		}

		private void HandleShowSettingsPage() {
			wizard.classes.WizardRunners.doSettingsPage( toolWindowParent, this );
		}

		/// <summary>
		/// Showing the start page always re-enables the menu, undoing any DisableMainMenu left by a
		/// wizard.
		/// </summary>
		private void HandleShowStatusPage() {
			wizard.classes.WizardRunners.showStartPage( toolWindowParent, this );

			EnableMainMenu();
		}

		/// <summary>
		/// The enable animation plays only if the menu is currently blurred, i.e. after
		/// DisableMainMenu; the busy flag on the logo is restored either way.
		/// </summary>
		public void EnableMainMenu() {
			if(MainMenuGrid.Effect != null) {
				BeginStoryboard( ( Storyboard )Resources["enableMenu"] );
			}
			MainMenuGrid.Effect = null;
			mainToolMenu.EnableControls();
			LogoImageTopLeft.IsEnabled = true;
		}

		/// <summary>
		/// Blurs the menu, disables its controls and clears the logo's enabled state, which
		/// Window_Closing uses to block quitting.
		/// </summary>
		public void DisableMainMenu() {
			MainMenuGrid.Effect = new BlurEffect();
			mainToolMenu.DisableControls();
			LogoImageTopLeft.IsEnabled = false;

			BeginStoryboard( ( Storyboard )Resources["disableMenu"] );
		}

		/// <summary>
		/// Trial-blocked commands return before anything changes. Otherwise the tool menu state is
		/// set for the command and at most one handler runs, since each check compares a different
		/// value. Command enabling is refreshed last.
		/// </summary>
		public void HandleMainCommand( MainCommands command ) {
			
			if(IsControlDisabledAfterTrial(command)) {
				return;
			}
			
			log.Info( "Executing mainCommand: " + command.ToString() );

			mainToolMenu.ReleaseAndLockControls( command );

			if(command == MainCommands.menu_encrypt) {
				HandleEncryptionWizard();
			}
			if(command == MainCommands.menu_encrypttodisc) {
				HandleEncryptionToDiscWizard();
			}
			if(command == MainCommands.menu_encryptmail) {
				HandleEncryptionAndMailWizard();
			}
			if(command == MainCommands.menu_decrypt) {
				HandleDecryptionWizard( null );
			}
			if(command == MainCommands.menu_deletefile) {
				HandleDeleteFileWizard();
			}
			if(command == MainCommands.menu_createpwdisc) {
				HandleCreatePwDisc();
			}
			if(command == MainCommands.menu_cleansystem) {
				HandleCleanSystem();
			}
			if(command == MainCommands.menu_service) {
				HandleShowServicePage();
			}
			if(command == MainCommands.menu_settings) {
				HandleShowSettingsPage();
			}
			if(command == MainCommands.menu_startpage) {
				HandleShowStatusPage();
			}
			if(command == MainCommands.menu_sendProblemReport) {
				SendReport("User initiated sending report", /*SPECIAL_TITLE*/ "Problem Report %APPNAME%", true);
			}

			HandleUpdateEnable();
		}

		/// <summary>
		/// Opens the folder through the shell's default handler, and only if it exists.
		/// </summary>
		public void OpenFolder( Peru.Uri uri ) {
			if(Peru.System.FolderExists( uri )) {
				Process.Start( new ProcessStartInfo( Peru.Pathes.UriToNativePath( uri ) ) { UseShellExecute = true } );
			}
		}

		// F1, the only shortcut: the help of the shown wizard page as its Help button gives it, else the general help.
		private void ShortCutsExecuted( object sender, ExecutedRoutedEventArgs e ) {
			NavigationControl navigation = toolWindowParent.Child is Common.Wizard.DefaultWizard shownWizard ? shownWizard.NavigationControl as NavigationControl : null;
			ShowHelp( navigation != null ? navigation.HelpTopicPrefix + navigation.HelpTopic : "" );
		}

		private void LogoImageTopLeft_MouseLeftButtonUp( object sender, MouseButtonEventArgs e ) {
			HandleMainCommand( MainCommands.menu_startpage );
		}

		/// <summary>
		/// Adds a position tag with a suffix for the trial state, e.g.
		/// "x-pos=buynow_bottom_bar_in_trial", or "_trial_finished" at zero days left.
		/// </summary>
		private void BuyNowButtonClick( object sender, RoutedEventArgs e ) {
			string sDaysLeftText = wizard.classes.AshInetHelper.GetTrialDaysLeft() == 0 ? "_trial_finished" : "_in_trial";
			wizard.classes.AshInetHelper.ExecuteAshInetMenuIdBuyNow( "x-pos=buynow_bottom_bar" + sDaysLeftText );
		}

		/// <summary>
		/// The start page is never blocked. Other commands are blocked only for a trial with
		/// exactly zero days left, except decrypt, service and settings, which stay available.
		/// </summary>
		public bool IsControlDisabledAfterTrial(MainCommands command) {
			if(command.Equals(MainCommands.menu_startpage)) {
				return false;
			} else {
				return wizard.classes.AshInetHelper.IsTrial()
					&& wizard.classes.AshInetHelper.GetTrialDaysLeft() == 0
					&& (!command.Equals(MainCommands.menu_decrypt) && !command.Equals(MainCommands.menu_service) && !command.Equals(MainCommands.menu_settings));
			}
		}
	}
}
