/*
 * Shows one cleaner group as an expander: the header check box summarizes the per-object check
 * boxes, which sit in a panel and in a dictionary keyed by object id. AddObject,
 * UpdateObjectCounter, SetCleanerResult and HandleRemoveObject each change an entry and then
 * rebuild every caption through HandleUpdateCaptionsRecurse, which also recomputes the header's
 * checked state. Counter changes and removals also ask the shared status control to refresh its
 * total caption. Selection flows both ways: a click on the header pushes its state down to every
 * object, and a click on an object recomputes the header.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Ash_Lang2.Interop;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard;

namespace PrivacyProtector
{
	/// <summary>
	/// One group of the system cleaner (e.g. temporary files): a header check box for the whole
	/// group and one check box per object with its trace count and, after a clean, its result.
	/// Object ids lie under the group's id (see SystemCleanerPage).
	/// </summary>
	public class CleanerGroupItem : Expander
	{
		/// <summary>
		/// Per-object state; the check box is both the visible row and the only place the selection
		/// is stored.
		/// </summary>
		private class CleanerObject
		{
			public CheckBox CheckBox;
			public string Text;
			public PrivacyLevel Level;
			public int Count;
			/// <summary>
			/// Stays empty until a clean reports a result; while empty, the caption has no " -
			/// result" suffix.
			/// </summary>
			public string ResultText = "";
		}

		private int m_nUniqueId;
		private string m_sText;
		private SystemCleanerStatusControl m_StatusControl;
		private CheckBox m_GroupCheckBox = new CheckBox();
		private StackPanel m_ObjectPanel = new StackPanel();
		private Dictionary<int, CleanerObject> m_aObjects = new Dictionary<int, CleanerObject>();

		public CleanerGroupItem(int nUniqueId, string sUniqueGroupName, string sText, SystemCleanerStatusControl statusControl)
		{
			m_nUniqueId = nUniqueId;
			m_sText = sText;
			m_StatusControl = statusControl;

			ToolTip = sUniqueGroupName;
			IsExpanded = true;
			m_GroupCheckBox.Click += GroupCheckBox_Click;
			Header = m_GroupCheckBox;
			m_ObjectPanel.Margin = new Thickness(20, 0, 0, 0);
			Content = m_ObjectPanel;

			// Registers this item with the status control under the group's id before any object
			// exists.
			m_StatusControl.AddWeakRootTreeItemReference(nUniqueId, this);
			// Gives the header its caption right away, with a count of 0 and an unchecked state,
			// since there are no objects yet.
			HandleUpdateCaptionsRecurse();
		}

		/// <summary>
		/// The traces of the objects still listed.
		/// </summary>
		internal int ElementCounter
		{
			// Sums the counts of the objects still in the dictionary, so removed objects drop out;
			// for example, counts 3 and 5 give 8.
			get
			{
				int nCount = 0;
				foreach (CleanerObject obj in m_aObjects.Values)
				{
					nCount += obj.Count;
				}
				return nCount;
			}
		}

		/// <summary>
		/// Critical and dubious traces start selected.
		/// </summary>
		public void AddObject(int nUniqueId, string sText, PrivacyLevel privacyLevel)
		{
			CleanerObject obj = new CleanerObject();
			obj.Text = sText;
			obj.Level = privacyLevel;
			obj.CheckBox = new CheckBox();
			// Critical and dubious objects start checked; every other level starts unchecked.
			obj.CheckBox.IsChecked = privacyLevel == PrivacyLevel.pl_critical || privacyLevel == PrivacyLevel.pl_dubious;
			// A click on one object only recomputes the header state; the other objects are
			// untouched.
			obj.CheckBox.Click += (sender, e) => UpdateGroupCheckBox();

			m_aObjects[nUniqueId] = obj;
			m_ObjectPanel.Children.Add(obj.CheckBox);
			// Rebuilding captions also recomputes the header, so the new object's default
			// selection shows there at once.
			HandleUpdateCaptionsRecurse();
		}

		public void UpdateObjectCounter(int nUniqueId, int nCount)
		{
			CleanerObject obj;
			// An unknown id is ignored, and neither the captions nor the status control are
			// refreshed.
			if (!m_aObjects.TryGetValue(nUniqueId, out obj)) return;

			obj.Count = nCount;
			HandleUpdateCaptionsRecurse();
			// The status control's total depends on this group's counts, so it is refreshed after
			// every counter change.
			m_StatusControl.UpdateCounterCaption();
		}

		/// <summary>
		/// Removes one object, or with the group's own id or bIsGroupItem all of them.
		/// </summary>
		public void HandleRemoveObject(int nUniqueId, bool bIsGroupItem)
		{
			// Passing the group's own id, or bIsGroupItem, empties both the dictionary and the
			// panel, which leaves the header at a count of 0 and unchecked.
			if (bIsGroupItem || nUniqueId == m_nUniqueId)
			{
				m_aObjects.Clear();
				m_ObjectPanel.Children.Clear();
			}
			else
			{
				CleanerObject obj;
				if (!m_aObjects.TryGetValue(nUniqueId, out obj)) return;

				m_aObjects.Remove(nUniqueId);
				m_ObjectPanel.Children.Remove(obj.CheckBox);
			}
			HandleUpdateCaptionsRecurse();
			m_StatusControl.UpdateCounterCaption();
		}

		public bool IsObjectSelected(int nUniqueId)
		{
			CleanerObject obj;
			// IsChecked is nullable; only true counts as selected, and an id that is not listed
			// reports false.
			return m_aObjects.TryGetValue(nUniqueId, out obj) && obj.CheckBox.IsChecked == true;
		}

		public void SetCleanerResult(int nUniqueId, CleanerResult nResult)
		{
			CleanerObject obj;
			if (!m_aObjects.TryGetValue(nUniqueId, out obj)) return;

			// An unlisted result value falls through to the error text.
			switch (nResult)
			{
				case CleanerResult.cr_ok:
					obj.ResultText = Lang._("PrivacyProtector.CleanerGroupItem.Result.Ok", "cleaned");
					break;
				case CleanerResult.cr_notNecassary:
					obj.ResultText = Lang._("PrivacyProtector.CleanerGroupItem.Result.NotNecessary", "nothing to clean");
					break;
				case CleanerResult.cr_DelayToReboot:
					obj.ResultText = Lang._("PrivacyProtector.CleanerGroupItem.Result.DelayToReboot", "removed at the next restart");
					break;
				case CleanerResult.cr_AbortedByUser:
					obj.ResultText = Lang._("PrivacyProtector.CleanerGroupItem.Result.Aborted", "aborted");
					break;
				default:
					obj.ResultText = Lang._("PrivacyProtector.CleanerGroupItem.Result.Error", "could not be cleaned");
					break;
			}
			// The result is appended after the count, e.g. "Text (12) - cleaned".
			HandleUpdateCaptionsRecurse();
		}

		/// <summary>
		/// Selects exactly the objects whose privacy level is in the list.
		/// </summary>
		public void SetSelectedItems(List<PrivacyLevel> levels)
		{
			foreach (CleanerObject obj in m_aObjects.Values)
			{
				// Objects whose level is not in the list are deselected, so an empty list
				// deselects every object.
				obj.CheckBox.IsChecked = levels.Contains(obj.Level);
			}
			UpdateGroupCheckBox();
		}

		public void HandleUpdateCaptionsRecurse()
		{
			// The header shows the group text with the summed trace count, e.g. "Temp (8)".
			m_GroupCheckBox.Content = m_sText + " (" + ElementCounter + ")";
			foreach (CleanerObject obj in m_aObjects.Values)
			{
				string sCaption = obj.Text + " (" + obj.Count + ")";
				if (obj.ResultText.Length > 0)
					sCaption += " - " + obj.ResultText;
				obj.CheckBox.Content = sCaption;
			}
			UpdateGroupCheckBox();
		}

		/// <summary>
		/// Checked when all objects are selected, unchecked when none is, undetermined between.
		/// </summary>
		private void UpdateGroupCheckBox()
		{
			int nSelected = 0;
			foreach (CleanerObject obj in m_aObjects.Values)
			{
				if (obj.CheckBox.IsChecked == true)
					nSelected++;
			}

			// With no objects, nSelected is 0, so the header is unchecked rather than checked; 2
			// of 3 selected gives null, shown as undetermined.
			if (nSelected == 0)
				m_GroupCheckBox.IsChecked = false;
			else if (nSelected == m_aObjects.Count)
				m_GroupCheckBox.IsChecked = true;
			else
				m_GroupCheckBox.IsChecked = null;
		}

		private void GroupCheckBox_Click(object sender, RoutedEventArgs e)
		{
			// Only a checked header selects; any other state, including undetermined, deselects
			// every object.
			bool bSelect = m_GroupCheckBox.IsChecked == true;
			foreach (CleanerObject obj in m_aObjects.Values)
			{
				// Setting IsChecked in code raises no Click on the object boxes; the header
				// already matches, since every object now has its state.
				obj.CheckBox.IsChecked = bSelect;
			}
		}
	}
}
