/*
 * Static helpers for the wizard: making a path relative to a base folder, refusing save targets on
 * read-only media with an error message, and walking up the WPF visual tree to an ancestor of a
 * given type. The read-only checks depend on PPApp.Instance and MainWindow.Instance being
 * available.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Security.Cryptography;
using Microsoft.Win32;
using Ash_Lang2.Interop;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using Peru;
using Uri = Peru.Uri;

namespace PrivacyProtector.wizard
{
	class utils
	{
		/// <summary>
		/// Converts both Uris to native paths first; when no relative part can be found, the full
		/// native path is returned, so the result is never empty unless the full path is.
		/// </summary>
		public static string TryGetRelativePath(Uri sFullUri, Uri sBaseUri)
		{
			string sFullPath = Pathes.UriToNativePath(sFullUri);
			string sBaseFolder = Pathes.UriToNativePath(sBaseUri);

			string sRelative = GetRelativePath(sFullPath, sBaseFolder);
			if (sRelative.Length == 0)
				return sFullPath;
			return sRelative;
		}

		/// <summary>
		/// Returns the part after the base plus one separator, else "". Example: "C:\data\a.txt"
		/// with base "C:\data" has length 7, the prefix matches, index 7 is a backslash, result
		/// "a.txt".
		/// </summary>
		public static string GetRelativePath(string sFullPath, string sBaseFolder)
		{
			int nLength = sBaseFolder.Length;
			// A base at least as long as the full path leaves nothing after it, and this test also
			// keeps index nLength in range below.
			if (nLength >= sFullPath.Length) 
				return "";

			// CompareTo is culture-aware and case-sensitive, so "c:\data" does not match a base of
			// "C:\data".
			if (sFullPath.Substring(0, nLength).CompareTo(sBaseFolder) != 0) 
				return "";

			// Stops "C:\database\x" matching base "C:\data", where index 7 is 'b'. A base with a
			// trailing separator, like "C:\data\", also gives "" for "C:\data\a".
			if (sFullPath[nLength] != '\\' && sFullPath[nLength] != '/')
				return "";

			return sFullPath.Substring(nLength+1);
		}


		/// <summary>
		/// Returns false after showing an error that names the file when its medium is read-only,
		/// true otherwise.
		/// </summary>
		public static bool CheckReadOnlyDestinationFile(Uri destinationUri)
		{
			if (PPApp.Instance.IsFileOnReadOnlyMedium(destinationUri))
			{
				String sMessage = Lang._("PrivacyProtector.File.ReadOnlyMedium.Text", "The file '%NAME%' cannot be saved because it is on a read-only medium. \n\nPlease save it to another location.");
				// The placeholder is replaced after translation, so translated texts must keep
				// %NAME%.
				sMessage = sMessage.Replace("%NAME%", destinationUri.Filename);
				String sTitle = Lang._("PrivacyProtector.File.ReadOnlyMedium.Caption", "Cannot save");
				MainWindow.Instance.ShowMessage(sMessage, sTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same check as CheckReadOnlyDestinationFile, but the message names no file.
		/// </summary>
		public static bool CheckReadOnlyDestinationFolder(Uri destinationUri)
		{
			if (PPApp.Instance.IsFileOnReadOnlyMedium(destinationUri))
			{
				String sMessage = Lang._("PrivacyProtector.Folder.ReadOnlyMedium.Text", "The destination folder is on a read-only medium. \n\nPlease save to another location.");
				String sTitle = Lang._("PrivacyProtector.Folder.ReadOnlyMedium.Caption", "Cannot save");
				MainWindow.Instance.ShowMessage(sMessage, sTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
			return true;
		}



		/// <summary>
		/// Starts at current itself and climbs via VisualTreeHelper.GetParent; returns the nearest
		/// T, or the outermost T when bReturnTopMost is set, or null if none.
		/// </summary>
		public static T FindAnchestor<T>(DependencyObject current, bool bReturnTopMost = false)
			where T : DependencyObject
		{
			while (current != null)
			{
				if (current is T)
				{
					if (bReturnTopMost)
					{
						// Searches above the match; null means current is already outermost.
						// Example: T item A inside T item B: from A this finds B, B's own search
						// finds nothing, so B is returned.
						DependencyObject parent = FindAnchestor<T>(VisualTreeHelper.GetParent(current), bReturnTopMost);
						if (null != parent && parent is T)
							return (T)parent;
					}
					return (T)current;
				}
				current = VisualTreeHelper.GetParent(current);
			}
			return null;
		}

	}
}
