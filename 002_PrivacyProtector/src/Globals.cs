/*
 * Declares shared contracts: main window access to stored settings, help and resources, a delegate
 * that maps a main command to a WPF data binding, a listener told about USB drive state changes,
 * and the numeric IDs of the main menu commands.
 */
using System;

namespace PrivacyProtector
{
	///////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// Interface definitions
	///////////////////////////////////////////////////////////////////////////////////////////////////////////////

	public partial interface IMainWindow
	{
		void StoreString(String sName, String sValue);
		string LoadString(String sName, String sDefault);
		void StoreInt(String sName, int nValue);
		/// <summary>
		/// Takes a nullable bool, so a caller can pass null as a third value besides true and
		/// false.
		/// </summary>
		void StoreBool(String sName, bool? bValue);
		int LoadInt(string sName, int nDefault);
		void StoreSystemString(String sName, String sValue);
		string LoadSystemString(String sName, String sDefault);
		void ShowHelp(String sHelpTopic);
		Object loadResource(String sResourceName);
	}

	/// <summary>
	/// Lets code ask for the Binding that belongs to a MainCommands value without knowing which
	/// object builds it.
	/// </summary>
	public delegate System.Windows.Data.Binding getBindingFromCommand(classes.MainCommands command);
} // namespace

namespace PrivacyProtector.classes
{
	public interface IUsbDriveEventListener
	{
		/// <summary>
		/// The drive is identified only by its letter as a string.
		/// </summary>
		void onStateChanged(String sDriveletter);
	}

	/// <summary>
	/// Values are explicit and 10 and 11 are skipped, so casting those ints gives undefined
	/// members; main_weeklySecurityScan uses int.MaxValue, far apart from the menu values 0 to 13.
	/// </summary>
	public enum MainCommands
	{
		none = 0,
		menu_encrypt = 1,
		menu_encrypttodisc = 2,
		menu_encryptmail = 3,
		menu_decrypt = 4,
		menu_deletefile = 5,
		menu_createpwdisc = 6,
		menu_cleansystem = 7,
		menu_service = 8,
		menu_settings = 9,
		menu_startpage = 12,
		menu_sendProblemReport = 13,
		main_weeklySecurityScan = int.MaxValue
	}
} // namespace
