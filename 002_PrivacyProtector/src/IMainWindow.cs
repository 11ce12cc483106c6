/*
 * Declares what other code may ask of the main window: a menu binding per command, a message box
 * with WPF types, a lazily made interop helper and the in-app notification list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;

using Ash_Lang2.Interop;

using PrivacyProtector.classes;

namespace PrivacyProtector {
	public partial interface IMainWindow {
		Binding getBindingFromCommand( MainCommands command );

		MessageBoxResult ShowMessage( string sText, string sCaption, MessageBoxButton buttons, MessageBoxImage icon );

		WindowInteropHelper AshInetInteropWindow { get; }

		List<Ash_Inet.Ash_Inet2.InAppMessageType> NotificationList { get; set; }
	}
}
