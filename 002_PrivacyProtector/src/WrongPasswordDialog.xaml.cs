using System;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector
{
	/// <summary>
	/// Interaction logic for WrongPasswordDialog.xaml
	/// </summary>
	public partial class WrongPasswordDialog : Common.ChromelessWindow
	{
		private static ILog Log = LogfileManager.Instance.GetCurrentClassLogger();

		private String m_sPassword;
		private PPEncoderObject.PassType m_passwordType;
		/// <summary>
		/// -1 means closed or cancelled, 1 means a password or key file was chosen.
		/// </summary>
		private int m_nResult;

		public WrongPasswordDialog()
        {
			m_sPassword = "";
			m_passwordType = PPEncoderObject.PassType.ptString;
			m_nResult = -1;
			try
			{
				// A failure is only logged, so the window is still built and shown.
				InitializeComponent();
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}
			Owner = MainWindow.Instance;
			base.Init();
			// set mouse area size of the window to match the size of the sizing border
			ResizeBorderSize = 17;
			// disable window resizing
			Resizable = false;
		}

		/// <summary>
		/// Blocks until the dialog closes. Returns 1 with the password or key file path, otherwise
		/// -1 with an empty password of type ptString.
		/// </summary>
		public int HandleShowModal(Window parent, out String sPassword, out PPEncoderObject.PassType nPasswordType)
		{
			Log.Info("Wrong password dialog called");
			// darken main window
			MainWindow.Instance.showDarkenRect();
			// center window on parent
			CenterOnParent(parent);
			// show window
			ShowModal(parent);

			// restore main window
			MainWindow.Instance.hideDarkenRect();

			// Set by whichever button closed the window.
			sPassword = m_sPassword;
			nPasswordType = m_passwordType;
			return m_nResult;
		}

		private void ImageButton_Click(object sender, EventArgs e)
		{
			m_nResult = -1;
			m_sPassword = "";
			m_passwordType = PPEncoderObject.PassType.ptString;
			Close();
		}

		private void OKButton_Click(object sender, EventArgs e)
		{
			m_sPassword = Password.Password;
			m_passwordType = PPEncoderObject.PassType.ptString;
			m_nResult = 1;
			Close();
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			m_nResult = -1;
			m_sPassword = "";
			m_passwordType = PPEncoderObject.PassType.ptString;
			Close();
		}


		private void ImageButtonHelp_Click(object sender, EventArgs e)
		{
			MainWindow.Instance.ShowHelp(Globals.HelpIDWrongPasswordPage);
		}

		private void ButtonSelectFile_Click(object sender, RoutedEventArgs e)
		{
			// The key file path goes back in place of the password, and the ptUri type tells
			// the caller how to read it.
			m_sPassword = MainWindow.Instance.HandleSelectFile("(*.*)|*.*", Globals.OPENFILE_WRONGPASSWORD_FILE);
			m_passwordType = PPEncoderObject.PassType.ptUri;
			m_nResult = 1;
			Close();
		}

	}
}
