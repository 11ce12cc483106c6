/*
 * Runs a page that scans the system for cleanable items as soon as it loads, shows what it finds
 * as a tree of group items, and cleans the selected items on request. Two background workers do
 * the scanning and cleaning and report back through events. Each progress handler queues its UI
 * changes on the dispatcher, then reads the cancel flag synchronously and returns -1 to ask the
 * worker to stop. An object's group key is its id rounded down to a multiple of 1000, and
 * m_aGroups maps that key to a weak reference to the group's tree item. Both workers share m_data
 * and m_CleanerAppObject, and the completion handlers read m_data's abort state and error count to
 * set the buttons and messages.
 */
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard;
using PrivacyProtector.wizard.classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
namespace PrivacyProtector
{
	public partial class SystemCleanerPage : UserControl
	{
		private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		/// <summary>
		/// Created in the constructor and handed to each worker through its StartParams, so the
		/// scan and the clean work on the same object; the finalizer disposes it.
		/// </summary>
		private PrivacyProtector.Interop.classes.PPCleanerAppObject m_CleanerAppObject;

		/// <summary>
		/// Each worker field is set when a run starts and cleared in its completion handler, unless
		/// that handler gets null event args.
		/// </summary>
		private PrivacyProtector.wizard.classes.ScanSystemBackgroundWorker m_ScanBackgroundWorker;
		private PrivacyProtector.wizard.classes.CleanSystemBackgroundWorker m_CleanBackgroundWorker;
		/// <summary>
		/// Set only by CancelButton_Click and cleared when a scan begins or a clean completes; the
		/// workers see it through the -1 return of the progress handlers.
		/// </summary>
		private bool m_bCancelPressed;

		/// <summary>
		/// The ScanItemsParent panel holds the group items, so this map needs only weak references.
		/// A lookup that finds a null or collected target is skipped quietly.
		/// </summary>
		private Dictionary<int, WeakReference> m_aGroups = new Dictionary<int, WeakReference>();
		/// <summary>
		/// Both workers receive this object, and the completion handlers read IsAborted and
		/// LastError from it after a run.
		/// </summary>
		private CleanSystemData m_data = new CleanSystemData(Globals.REG_CLEANDATA_BASEKEY);

		#region constructor, destructor
		/// <summary>
		/// InitDefaultValues runs before the XAML is built, and the cleaner object is created last.
		/// No worker starts here; the scan begins in UserControl_Loaded.
		/// </summary>
		public SystemCleanerPage()
		{
			this.m_bCancelPressed = false;
			this.m_data.InitDefaultValues();
			this.InitializeComponent();
			this.m_CleanerAppObject = PPApp.Instance.CreateCleanerAppObject();
		}

		~SystemCleanerPage()
		{
			if(this.m_CleanerAppObject != null)
				this.m_CleanerAppObject.Dispose();

			this.m_CleanerAppObject = null;
		}
		#endregion

		#region event handler implemenation of background tasks
		/// <summary>
		/// Writes the same text to the status control and the progress label.
		/// </summary>
		void CleanSystemBackgroundWorker_ChangeActionText(string sText, double fValue)
		{
			this.StatusControl.StatusLabel1 = sText;
			this.ProgressLabel.Content = sText;
		}

		/// <summary>
		/// Handles the end of a group or object during cleaning: it always moves the progress bar,
		/// but only changes the tree for a result of cr_ok or cr_DelayToReboot.
		/// </summary>
		void CleanSystemBackgroundWorker_HandleGroupObjectEnd(int nUniqueId, string sText, double fValue, CleanerResult nResult, bool bIsGroupItem)
		{
			// fValue is a fraction of the whole run, so 0.375 gives 37 after truncation.
			int nValue = (int)(fValue * 100.0);
			this.ProgressBarControl.Value = nValue;

			// Any other result leaves the item in the tree, so the user can still see what was not
			// cleaned.
			if(nResult != CleanerResult.cr_ok && nResult != CleanerResult.cr_DelayToReboot)
				return;

			// Integer division drops the last three digits, so id 3042 gives group key 3000, and a
			// group id such as 3000 maps to itself.
			int nGroupId = (nUniqueId / 1000) * 1000;
			if(!this.m_aGroups.ContainsKey(nGroupId)) return;

			// When the id is the group key itself, the whole group has ended, so captions are
			// refreshed instead of an entry being removed.
			if(nGroupId == nUniqueId)
				this.StatusControl.HandleUpdateCaptionsRecurse();

			WeakReference weakGroup = this.m_aGroups[nGroupId];
			if(weakGroup == null) return;

			CleanerGroupItem pItem = weakGroup.Target as CleanerGroupItem;
			if(pItem == null) return;

			if(nGroupId == nUniqueId)
				pItem.HandleUpdateCaptionsRecurse();
			else
				pItem.HandleRemoveObject(nUniqueId, bIsGroupItem);
		}

		/// <summary>
		/// During scanning, an item that ended with hits keeps its place and gets its counter
		/// updated. An item with zero hits is removed, and an empty group is dropped from the
		/// panel, the map and the status control.
		/// </summary>
		void ScanSystemBackgroundWorker_HandleGroupObjectEnd(int nUniqueId, string sText, double fValue, int nCount, bool bIsGroupItem)
		{
			int nValue = (int)(fValue * 100.0);
			this.ProgressBarControl.Value = nValue;

			// For example, nCount 12 only updates the counter and returns, so the group item stays
			// in the tree.
			if(nCount > 0)
			{
				this.ScanSystemBackgroundWorker_UpdateObjectCounter(nUniqueId, sText, fValue, nCount);
				return;
			}

			int nGroupId = (nUniqueId / 1000) * 1000;
			if(!this.m_aGroups.ContainsKey(nGroupId)) return;

			WeakReference weakGroup = this.m_aGroups[nGroupId];
			if(weakGroup == null) return;

			CleanerGroupItem pItem = weakGroup.Target as CleanerGroupItem;
			if(pItem != null)
				pItem.HandleRemoveObject(nUniqueId, bIsGroupItem);

			// A group that ended with no hits is removed from all three places, so later ids in
			// that range find no key and are ignored.
			if(bIsGroupItem)
			{
				this.ScanItemsParent.Children.Remove(pItem);

				this.m_aGroups.Remove(nGroupId);
				this.StatusControl.RemoveWeakRootTreeItemReference(nGroupId);
			}
		}

		void CleanSystemBackgroundWorker_UpdateObjectCounter(int nUniqueId, string sText, double fValue, int nCount)
		{
		}

		/// <summary>
		/// Looks up the group item for the id and sets its counter for that object; an unknown or
		/// collected group is ignored.
		/// </summary>
		void ScanSystemBackgroundWorker_UpdateObjectCounter(int nUniqueId, string sText, double fValue, int nCount)
		{
			int nGroupId = (nUniqueId / 1000) * 1000;
			if(!this.m_aGroups.ContainsKey(nGroupId)) return;

			WeakReference weakGroup = this.m_aGroups[nGroupId];
			if(weakGroup == null) return;

			CleanerGroupItem pItem = weakGroup.Target as CleanerGroupItem;
			if(pItem != null)
				pItem.UpdateObjectCounter(nUniqueId, nCount);
		}

		void ScanSystemBackgroundWorker_ChangeActionText(string sText, double fValue)
		{
			this.StatusControl.StatusLabel1 = sText;
			this.ProgressLabel.Content = sText;
		}

		/// <summary>
		/// Reuses the scan's action-text helper, since both write the same two labels.
		/// </summary>
		void CleanSystemBackgroundWorker_NewGroup(int nUniqueId, string sText, double fValue)
		{
			string sActionText = Lang._("PrivacyProtector.CleanNewGroup.ActionText", "Cleaning: %OBJECT%.");
			sActionText = sActionText.Replace("%OBJECT%", sText);
			this.ScanSystemBackgroundWorker_ChangeActionText(sActionText, fValue);
		}

		/// <summary>
		/// Builds the visible group item for a new scan group and registers it under its own id.
		/// </summary>
		void ScanSystemBackgroundWorker_NewGroup(int nUniqueId, string sText, double fValue)
		{
			string sActionText = Lang._("PrivacyProtector.NewGroup.ActionText", "Scanning: %OBJECT%.");
			sActionText = sActionText.Replace("%OBJECT%", sText);
			this.ScanSystemBackgroundWorker_ChangeActionText(sActionText, fValue);

			// The group name comes from the cleaner object for this id, and the caption text comes
			// from the worker.
			CleanerGroupItem pNewItem = new CleanerGroupItem(
					nUniqueId,
					this.m_CleanerAppObject.GetUniqueGroupName(nUniqueId),
					sText,
					this.StatusControl);
			this.ScanItemsParent.Children.Add(pNewItem);
			// Later lookups build the key as (id / 1000) * 1000, so a group is found only if its
			// own id is a multiple of 1000.
			this.m_aGroups[nUniqueId] = new WeakReference(pNewItem);
		}

		/// <summary>
		/// During cleaning, a new object only changes the action text; the tree entry already
		/// exists from the scan.
		/// </summary>
		void CleanSystemBackgroundWorker_NewObject(int nUniqueId, string sText, double fValue, PrivacyLevel privacyLevel)
		{
			string sActionText = Lang._("PrivacyProtector.NewObjectClean.ActionText", "Cleaning: %OBJECT%");
			sActionText = sActionText.Replace("%OBJECT%", sText);
			this.ScanSystemBackgroundWorker_ChangeActionText(sActionText, fValue);
		}


		/// <summary>
		/// Adds a newly examined object to its group with its privacy level, which the preselect
		/// menu later filters on.
		/// </summary>
		void ScanSystemBackgroundWorker_NewObject(int nUniqueId, string sText, double fValue, PrivacyLevel privacyLevel)
		{
			string sActionText = Lang._("PrivacyProtector.NewObject.ActionText", "Examining: %OBJECT%");
			sActionText = sActionText.Replace("%OBJECT%", sText);
			this.ScanSystemBackgroundWorker_ChangeActionText(sActionText, fValue);

			// An object whose group is not in the map, for example one removed after ending with
			// no hits, is not added anywhere.
			int nGroupId = (nUniqueId / 1000) * 1000;
			if(!this.m_aGroups.ContainsKey(nGroupId)) return;

			WeakReference weakGroup = this.m_aGroups[nGroupId];
			if(weakGroup == null) return;

			CleanerGroupItem pItem = weakGroup.Target as CleanerGroupItem;
			if(pItem != null)
				pItem.AddObject(nUniqueId, sText, privacyLevel);
		}

		void CleanSystemBackgroundWorker_BeginScan(string sText, double fValue)
		{

		}

		/// <summary>
		/// A new scan starts from an empty tree: the cancel flag is reset, Clean is disabled, and
		/// all earlier groups are dropped.
		/// </summary>
		void ScanSystemBackgroundWorker_BeginScan(string sText, double fValue)
		{
			this.ScanSystemBackgroundWorker_ChangeActionText(sText, fValue);

			this.m_bCancelPressed = false;
			this.CleanButton.IsEnabled = false;
			this.m_aGroups.Clear();
			this.ScanItemsParent.Children.Clear();
		}
		#endregion

		#region event handler of scanner thread
		/// <summary>
		/// The clean worker asks, for each object, whether to clean it. The answer is false unless
		/// the object's group item exists and reports the object as selected.
		/// </summary>
		bool CleanSystemBackgroundWorker_ObjectCleanEnabled(object sender, int nUniqueId)
		{
			bool bResult = false;
			// Invoke blocks until the UI thread has run the delegate, so bResult is filled in
			// before it is returned.
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
			{
				int nGroupId = (nUniqueId / 1000) * 1000;
				if(this.m_aGroups.ContainsKey(nGroupId))
				{
					WeakReference weakGroup = this.m_aGroups[nGroupId];
					if(weakGroup != null)
					{
						CleanerGroupItem pCleanerGroup = weakGroup.Target as CleanerGroupItem;
						if(pCleanerGroup != null)
							bResult = pCleanerGroup.IsObjectSelected(nUniqueId);
					}
				}
			}));
			return bResult;
		}

		/// <summary>
		/// Records a clean result on the object's tree item. BeginInvoke only queues the work, so
		/// the method returns 0 at once, before the item is updated.
		/// </summary>
		int CleanSystemBackgroundWorker_UpdateObjectCleanState(object sender, int nUniqueId, CleanerResult nResult)
		{
			this.Dispatcher.BeginInvoke(new Action(delegate
			{
				int nGroupId = (nUniqueId / 1000) * 1000;
				if(this.m_aGroups.ContainsKey(nGroupId))
				{
					WeakReference weakGroup = this.m_aGroups[nGroupId];
					if(weakGroup != null)
					{
						CleanerGroupItem pCleanerGroup = weakGroup.Target as CleanerGroupItem;
						if(pCleanerGroup != null)
							pCleanerGroup.SetCleanerResult(nUniqueId, nResult);
					}
				}
			}));
			return 0;
		}

		/// <summary>
		/// Sends one clean progress event to the matching handler, then reports whether the user
		/// has asked to cancel.
		/// </summary>
		int CleanSystemBackgroundWorker_UpdateObjectProgressState(object sender, CleanerState state, int nUniqueId, String sText, double fValue, int nValue)
		{
			// The switch runs later on the UI thread, and states not listed here are ignored.
			this.Dispatcher.BeginInvoke(new Action(delegate
			{
				switch (state)
				{
					case CleanerState.cs_BeginClean:
						this.CleanSystemBackgroundWorker_BeginScan(sText, fValue);
						break;

					case CleanerState.cs_GroupEndClean:
						this.CleanSystemBackgroundWorker_HandleGroupObjectEnd(nUniqueId, sText, fValue, (CleanerResult)nValue, true);
						break;
					case CleanerState.cs_ObjectEndClean:
						this.CleanSystemBackgroundWorker_HandleGroupObjectEnd(nUniqueId, sText, fValue, (CleanerResult)nValue, false);
						break;

					case CleanerState.cs_ObjectUpdateClean:	
						this.CleanSystemBackgroundWorker_UpdateObjectCounter(nUniqueId, sText, fValue, nValue);
						break;

					case CleanerState.CleanerStateCleanUpdateActionText:
						this.CleanSystemBackgroundWorker_ChangeActionText(sText, fValue);
						break;

					case CleanerState.cs_NewGroupClean:		
						this.CleanSystemBackgroundWorker_NewGroup(nUniqueId, sText, fValue);
						break;
					case CleanerState.cs_NewObjectClean:		
						this.CleanSystemBackgroundWorker_NewObject(nUniqueId, sText, fValue, (PrivacyLevel)nValue);
						break;
				}
			}));

			// Invoke waits for the UI thread. Both calls use Normal priority, so the update queued
			// above is processed before the flag is read.
			bool bCancel = false;
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
			{
				bCancel = this.m_bCancelPressed;
			}));

			return bCancel ? -1 : 0;
		}

		/// <summary>
		/// The scan counterpart of the clean progress router, with the scan states. It returns -1
		/// once cancel has been pressed, otherwise 0.
		/// </summary>
		int ScanSystemBackgroundWorker_UpdateObjectProgressState(object sender, CleanerState state, int nUniqueId, String sText, double fValue, int nValue)
		{
			this.Dispatcher.BeginInvoke(new Action(delegate
			{
				switch (state)
				{
					case CleanerState.cs_BeginScan:
						this.ScanSystemBackgroundWorker_BeginScan(sText, fValue);
						break;

					case CleanerState.cs_GroupEndScan:
						this.ScanSystemBackgroundWorker_HandleGroupObjectEnd(nUniqueId, sText, fValue, nValue, true);
						break;
					case CleanerState.cs_ObjectEndScan:
						this.ScanSystemBackgroundWorker_HandleGroupObjectEnd(nUniqueId, sText, fValue, nValue, false);
						break;

					case CleanerState.cs_ObjectUpdateScan:	
						this.ScanSystemBackgroundWorker_UpdateObjectCounter(nUniqueId, sText, fValue, nValue);
						break;

					case CleanerState.CleanerStateUpdateActionText:
						this.ScanSystemBackgroundWorker_ChangeActionText(sText, fValue);
						break;

					case CleanerState.cs_NewGroupScan:		
						this.ScanSystemBackgroundWorker_NewGroup(nUniqueId, sText, fValue);
						break;
					case CleanerState.cs_NewObjectScan:		
						this.ScanSystemBackgroundWorker_NewObject(nUniqueId, sText, fValue, (PrivacyLevel)nValue);
						break;
				}
			}));

			bool bCancel = false;
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
			{
				bCancel = this.m_bCancelPressed;
			}));

			return bCancel ? -1 : 0;
		}
		#endregion

		#region method to clear the main tree
		/// <summary>
		/// Empties the map, the panel and the status control's root references together, then
		/// refreshes the captions so the totals match the empty tree.
		/// </summary>
		void ClearTree() 
		{
			this.m_aGroups.Clear();
			this.ScanItemsParent.Children.Clear();
			this.StatusControl.RemoveWeakRootTreeItemReferences();
			this.StatusControl.HandleUpdateCaptionsRecurse();
		}
		#endregion

		#region Clean terminated implementation
		/// <summary>
		/// Runs when the scan worker finishes. It logs the outcome, hides the progress overlay and
		/// restores the buttons.
		/// </summary>
		void ScanSystemBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{

			if (e == null)
				this.log.Info("ScanSystemBackgroundWorker results: null");
			else
				this.log.Info("ScanSystemBackgroundWorker results: cancelled: " + e.Cancelled + " aborted: " + this.m_data.IsAborted + "errorresult: " + this.m_data.LastError);

			this.ShowProgress(false, false);

			// With null args the progress overlay is already hidden, but the worker field and the
			// buttons keep their running state.
			if(e == null) return;

			this.m_ScanBackgroundWorker = null;

			// A cancelled scan is marked as aborted and its partial tree is cleared.
			// m_bCancelPressed stays set, so CleanButton_Click returns early until a new scan
			// resets it.
			if (e.Cancelled || this.m_bCancelPressed)
			{
				this.m_data.IsAborted = true;

				string sText1 = Lang._("PrivacyProtector.ScanAbortedByUser.text", "The system scan was aborted");
				string sText2 = Lang._("PrivacyProtector.ScanAbortedByUser.caption", "System scan aborted.");

				this.BackgroundWorker_ShowMessage(this, 0x00000040, sText1, sText2);

				this.ClearTree();
			}

			// Clean is enabled only after a scan that was neither aborted nor cancelled.
			this.CleanButton.IsEnabled = !this.m_data.IsAborted && !this.m_bCancelPressed;

			this.CancelButton.Visibility = Visibility.Collapsed;
			this.PreselectButton.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Always returns the image stored under one fixed application resource key.
		/// </summary>
		public ImageSource DriveIcon
		{
			get
			{
				string sDrive = "ScanSystemPage.StateIcon.ScanWarning";
				return (ImageSource)Application.Current.Resources[sDrive];
			}
		}

		/// <summary>
		/// Starts a scan every time the control is loaded: the progress overlay and Cancel are
		/// shown, Clean and Preselect are hidden or disabled, and the shared cleaner object is
		/// passed in.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.CleanButton.IsEnabled = false;
			this.ShowProgress(true, false);

			this.CancelButton.Visibility = Visibility.Visible;
			this.PreselectButton.Visibility = Visibility.Collapsed;

			this.m_ScanBackgroundWorker = new ScanSystemBackgroundWorker(this.m_data);
			this.m_ScanBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ScanSystemBackgroundWorker_RunWorkerCompleted);
			this.m_ScanBackgroundWorker.UpdateObjProgressState += new ScanSystemBackgroundWorker.UpdateObjectProgressStateEventHandler(ScanSystemBackgroundWorker_UpdateObjectProgressState);

			ScanSystemBackgroundWorker.StartParams startparams = new ScanSystemBackgroundWorker.StartParams();
			startparams.cleanerAppObject = this.m_CleanerAppObject;
			this.m_ScanBackgroundWorker.RunWorkerAsync(startparams);
		}

		/// <summary>
		/// Showing progress also disables the main menu, and hiding it enables the menu again.
		/// Hidden keeps both grids' layout space, where Collapsed would not.
		/// </summary>
		public void ShowProgress(Boolean bProgressVisible, Boolean bFail)
		{
			if(bProgressVisible)
				MainWindow.Instance.DisableMainMenu();
			else
				MainWindow.Instance.EnableMainMenu();

			this.ProgressGrid.Visibility = bProgressVisible ? Visibility.Visible : Visibility.Hidden;
			this.ShadowGrid.Visibility = bProgressVisible ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// Starts a clean of the items still in the tree. The worker asks ObjectCleanEnabled for
		/// each object, so only selected objects are cleaned.
		/// </summary>
		private void CleanButton_Click(object sender, RoutedEventArgs e)
		{
			this.log.Info("systemcleanerpage clean initiated");
			// A cancel left over from a scan blocks the clean.
			if(this.m_bCancelPressed) return;

			this.ShowProgress(true, false);
			this.CleanButton.IsEnabled = false;

			this.CancelButton.Visibility = Visibility.Visible;
			this.PreselectButton.Visibility = Visibility.Collapsed;

			this.m_CleanBackgroundWorker = new CleanSystemBackgroundWorker(this.m_data);
			this.m_CleanBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CleanSystemBackgroundWorker_RunWorkerCompleted);
			this.m_CleanBackgroundWorker.UpdateObjProgressState += new CleanSystemBackgroundWorker.UpdateObjectProgressStateEventHandler(CleanSystemBackgroundWorker_UpdateObjectProgressState);
			this.m_CleanBackgroundWorker.UpdateObjCleanState += new CleanSystemBackgroundWorker.UpdateObjectCleanStateEventHandler(CleanSystemBackgroundWorker_UpdateObjectCleanState);
			this.m_CleanBackgroundWorker.ObjectCleanEnabled += new CleanSystemBackgroundWorker.ObjectCleanEnabledEventHandler(CleanSystemBackgroundWorker_ObjectCleanEnabled);

			CleanSystemBackgroundWorker.StartParams startparams = new CleanSystemBackgroundWorker.StartParams();
			startparams.cleanerAppObject = this.m_CleanerAppObject;
			this.m_CleanBackgroundWorker.RunWorkerAsync(startparams);
		}

		/// <summary>
		/// Shows a message on the UI thread and blocks until it is closed, so the button result can
		/// be returned to the caller.
		/// </summary>
		private int BackgroundWorker_ShowMessage(object sender, int nButtonType, String sText1, String sText2)
		{
			int nResult = 0;
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
			{
				nResult = MainWindow.Instance.ShowMfcMessage(nButtonType, sText1, sText2);
			}));
			return nResult;
		}

		/// <summary>
		/// Runs when the clean worker finishes. It reports a cancel or abort, shows the error count
		/// if there is one, resets the error count and restores the buttons.
		/// </summary>
		void CleanSystemBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e == null)
				this.log.Info("CleanSystemBackgroundWorker results: null");
			else
				this.log.Info("CleanSystemBackgroundWorker results: cancelled: " + e.Cancelled + " cancel pressed: " + this.m_bCancelPressed + "aborted: " + this.m_data.IsAborted + "errorresult: " + this.m_data.LastError);

			this.ShowProgress(false, false);

			if(e == null) return;

			this.m_CleanBackgroundWorker = null;

			// IsAborted may already be set in m_data when this runs; any of the three conditions
			// leads to the same abort message.
			if (e.Cancelled || this.m_bCancelPressed || this.m_data.IsAborted)
			{
				this.m_data.IsAborted = true;

				string sText1 = Lang._("PrivacyProtector.CleanAbortedByUser.text", "The system clean process was aborted");
				string sText2 = Lang._("PrivacyProtector.CleanAbortedByUser.caption", "System clean process aborted.");
				this.BackgroundWorker_ShowMessage(this, 0x00000040, sText1, sText2);
			}
			// A cancel ends with this run, so Clean again starts a new one.
			this.m_bCancelPressed = false;

			// Clean again is offered only while the status control still counts elements.
			this.CleanButton.IsEnabled = (this.StatusControl.ElementCounter > 0);
			this.CleanButton.Content = Lang._("PrivacyProtector.CleanAgain", "Clean again");

			// A LastError of -555 marks the run as aborted and shows no error dialog.
			if(this.m_data.LastError == -555)
				this.m_data.IsAborted = true;
			else
			{
				// A positive LastError is shown as an error count, for example 3 gives "3 errors
				// were detected".
				if (this.m_data.LastError > 0)
				{
					string sText1 = Lang._("PrivacyProtector.CleanErrorCount.text", "%COUNT% errors were detected during the system clean process.\n\nPlease close all open programs and start the clean process again.");
					sText1 = sText1.Replace("%COUNT%", this.m_data.LastError.ToString());

					string sText2 = Lang._("PrivacyProtector.CleanErrorCount.caption", "System clean errors.");
					MainWindow.Instance.ShowMessage(sText1, sText2, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			// Reset so the next clean starts from zero.
			this.m_data.LastError = 0;

			this.CancelButton.Visibility = Visibility.Collapsed;
			this.PreselectButton.Visibility = Visibility.Visible;
		}

		private void HelpButton_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Instance.ShowHelp(Globals.HelpIDSystemCleanerPage);
		}

		/// <summary>
		/// Only sets the flag after the user confirms. The running worker stops when a later
		/// progress event returns -1.
		/// </summary>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			if(!MainWindow.Instance.AskForCancel()) return;
			this.log.Info("SystemCleanderPage - cancel button pressed");
			this.m_bCancelPressed = true;
		}

		/// <summary>
		/// Scrolls exactly one line per wheel event, whatever the size of Delta. Marking the event
		/// handled stops the default wheel scrolling.
		/// </summary>
		private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if(e.Delta > 0)
				this.CleanerScrollViewer.LineUp();
			else
				this.CleanerScrollViewer.LineDown();

			e.Handled = true;
		}
		#endregion

		/// <summary>
		/// Passes the same level list to every group item still alive in the map.
		/// </summary>
		private void selectLevels(List<PrivacyLevel> levels)
		{
			foreach(int nKey in this.m_aGroups.Keys)
			{
				WeakReference weakGroup = this.m_aGroups[nKey];
				if(weakGroup == null) return;

				CleanerGroupItem pItem = weakGroup.Target as CleanerGroupItem;
				if(pItem != null)
					pItem.SetSelectedItems(levels);
			}
		}

		/// <summary>
		/// Builds a new context menu on each click, with four presets that each pass a list of
		/// privacy levels to selectLevels.
		/// </summary>
		private void Preselect_Click(object sender, RoutedEventArgs e)
		{
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.PlacementTarget = this.PreselectButton;
		
			MenuItem noneMenuItem = new MenuItem();
			noneMenuItem.Header = Lang._("PrivacyProtector.SystemCleanerPage.SelectNone", "None");
			noneMenuItem.Click += delegate (object s2, RoutedEventArgs e2)
			{
				// An empty list is the None preset.
				List<PrivacyLevel> levels = new List<PrivacyLevel>();
				this.selectLevels(levels);
			};
			contextMenu.Items.Add(noneMenuItem);

			MenuItem criticalMenuItem = new MenuItem();
			criticalMenuItem.Header = Lang._("PrivacyProtector.SystemCleanerPage.SelectCritical", "Only critical");
			criticalMenuItem.Click += delegate (object s2, RoutedEventArgs e2)
			{
				List<PrivacyLevel> levels = new List<PrivacyLevel>();
				levels.Add(PrivacyLevel.pl_critical);
				this.selectLevels(levels);
			};
			contextMenu.Items.Add(criticalMenuItem);

			MenuItem criticalAndDubiousMenuItem = new MenuItem();
			criticalAndDubiousMenuItem.Header = Lang._("PrivacyProtector.SystemCleanerPage.SelectCriticalDubious", "Only critical and dubious");
			criticalAndDubiousMenuItem.Click += delegate (object s2, RoutedEventArgs e2)
			{
				List<PrivacyLevel> levels = new List<PrivacyLevel>();
				levels.Add(PrivacyLevel.pl_critical);
				levels.Add(PrivacyLevel.pl_dubious);
				this.selectLevels(levels);
			};
			contextMenu.Items.Add(criticalAndDubiousMenuItem);

			MenuItem allMenuItem = new MenuItem();
			allMenuItem.Header = Lang._("PrivacyProtector.SystemCleanerPage.SelectAll", "All");
			allMenuItem.Click += delegate (object s2, RoutedEventArgs e2)
			{
				List<PrivacyLevel> levels = new List<PrivacyLevel>();
				// Enum.GetValues lists every PrivacyLevel value, so All also covers any level
				// added to the enum later.
				foreach (PrivacyLevel privacyLevel in Enum.GetValues(typeof(PrivacyLevel)))
				{
					levels.Add(privacyLevel);
				}
				this.selectLevels(levels);
			};
			contextMenu.Items.Add(allMenuItem);

			contextMenu.IsOpen = true;
		} 
	}
}
