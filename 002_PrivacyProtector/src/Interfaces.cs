/*
 * Declares contracts used by the wizard: an uploader that talks to a photo portal using a client
 * ID, secret, scope and callback URL, listeners and recursive update hooks for the scan tree view,
 * and the selection, navigation and batch API of a file list box. Each is an interface only, so
 * the behaviour lives in the implementing classes.
 */
using System;
using System.Collections.Generic;
using Common;
using System.Collections.Specialized;
using System.Windows;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Ash_Lang2.Interop;
using System.Windows.Controls;
using System.Windows.Documents;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.classes;
using PrivacyProtector.wizard.classes;
using PrivacyProtector.wizard.controls;
using PrivacyProtector.wizard.classes.ScanTreeview;
using Peru;

namespace PrivacyProtector
{
    namespace wizard
    {
		public interface IUploader
		{
			string PortalName { get; }
			string ClientID { get; }
			string ClientSecret { get; }
			string ClientScope { get; }
			/// <summary>
			/// Only a number is declared here; its unit is set by each implementer.
			/// </summary>
			int MaxImageSize { get; }

			/// <summary>
			/// Takes the album by name and is declared to give back an Album in either case,
			/// whether it already existed or not.
			/// </summary>
			Portal.Album getOrCreateAlbum(Portal.Portal portal, string albumname);
			/// <summary>
			/// Takes the portal, the photo's Uri, its title and description and the target album's
			/// id, and returns a Peru.Uri.
			/// </summary>
			Peru.Uri UploadPhoto(Portal.Portal portal, Peru.Uri uri, string title, string description, string albumId);
			string CallbackURL { get; }
			Portal.AlbumList getAlbumList(Portal.Portal Portal);
			System.Uri IconUri { get; }
			string HelpTopic { get; }
		}

		namespace classes
		{
			namespace ScanTreeview
			{
				public interface ICleanerScanTreeviewEventListener
				{
					void onTreeViewItemSelected(CleanerScanTreeviewItem treeviewItem);
					void onTreeViewItemClicked(CleanerScanTreeviewItem treeviewItem);
				}

				/// <summary>
				/// The Recurse suffix marks both methods as passing caption and selection updates
				/// through nested tree items.
				/// </summary>
				public interface INotifyParentObject
				{
					void HandleUpdateCaptionsRecurse();
					/// <summary>
					/// bEnforceSelection is passed along with each selection update.
					/// </summary>
					void HandleUpdateSelectionRecurse(bool bEnforceSelection);
				}
			}
		}

		namespace controls
		{
			public interface IFileListBox
			{
				FileListboxItem SelectedItem { get; set; }
				int GetItemIndex(Peru.Uri file);
				void SelectItems(List<Peru.Uri> items);
				/// <summary>
				/// bEnsureItemVisible lets the caller also ask for the selected item to be scrolled
				/// into view.
				/// </summary>
				void SelectItem(int nIndex, bool bEnsureItemVisible);
				int GetItemCount();
				int GetSelectedCount();
				int GetActualItemIndex();
				/// <summary>
				/// Takes both a folder and a file within it, and reports success as a bool.
				/// </summary>
				bool SetCurrentFolderUri(Peru.Uri folder, Peru.Uri file);
				int GetFirstUnselectedItemId();
				/// <summary>
				/// A second way to pick an unselected item id, next to GetFirstUnselectedItemId.
				/// </summary>
				int GetBestFitUnselectedItemId();
				List<Peru.Uri> GetSelectedItemUris();
				void ChangeVisualMode(int nMode);
				void HandleUpdateItemSizes();
				void PrepareBatchProcessing();
				/// <summary>
				/// Declared as a pair with PrepareBatchProcessing, named as the start and end of
				/// batch work.
				/// </summary>
				void FinalizeBatchProcessing();
				void SelectAllItems();
				void UnSelectAllItems();
				void BreakLoading();
				/// <summary>
				/// Uses the standard collection change event, so listeners get add, remove or reset
				/// arguments.
				/// </summary>
				event NotifyCollectionChangedEventHandler CollectionChanged;
			}
		}
	}
}
