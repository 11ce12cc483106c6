using System;
using System.Collections.Generic;
using System.Windows.Controls;

using Ash_Lang2.Interop;

namespace PrivacyProtector.wizard
{
    /// <summary>
    /// Head of the system cleaner page: the current action, and the number of privacy traces the
    /// group items still list. Each CleanerGroupItem registers itself here by its group id and is
    /// held weakly, like the page holds it.
    /// </summary>
    public class SystemCleanerStatusControl : UserControl
    {
        private Label m_StatusLabel = new Label();
        private Label m_CounterLabel = new Label();
        private Dictionary<int, WeakReference> m_aRootTreeItems = new Dictionary<int, WeakReference>();

        public SystemCleanerStatusControl()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(m_StatusLabel);
            panel.Children.Add(m_CounterLabel);
            Content = panel;
            UpdateCounterCaption();
        }

        public string StatusLabel1
        {
            set { m_StatusLabel.Content = value; }
        }

        /// <summary>
        /// The traces of all objects still listed, i.e. what a clean could still remove.
        /// </summary>
        public int ElementCounter
        {
            get
            {
                int nCount = 0;
                foreach (CleanerGroupItem item in GetRootTreeItems())
                {
                    nCount += item.ElementCounter;
                }
                return nCount;
            }
        }

        internal void AddWeakRootTreeItemReference(int nGroupId, CleanerGroupItem item)
        {
            m_aRootTreeItems[nGroupId] = new WeakReference(item);
        }

        public void RemoveWeakRootTreeItemReference(int nGroupId)
        {
            m_aRootTreeItems.Remove(nGroupId);
            UpdateCounterCaption();
        }

        public void RemoveWeakRootTreeItemReferences()
        {
            m_aRootTreeItems.Clear();
            UpdateCounterCaption();
        }

        /// <summary>
        /// Refreshes the captions of every group and its objects, then the counter.
        /// </summary>
        public void HandleUpdateCaptionsRecurse()
        {
            foreach (CleanerGroupItem item in GetRootTreeItems())
            {
                item.HandleUpdateCaptionsRecurse();
            }
            UpdateCounterCaption();
        }

        internal void UpdateCounterCaption()
        {
            string sCaption = Lang._("PrivacyProtector.SystemCleanerStatus.Counter", "%COUNT% privacy traces found");
            m_CounterLabel.Content = sCaption.Replace("%COUNT%", ElementCounter.ToString());
        }

        private List<CleanerGroupItem> GetRootTreeItems()
        {
            List<CleanerGroupItem> aItems = new List<CleanerGroupItem>();
            foreach (WeakReference weakItem in m_aRootTreeItems.Values)
            {
                CleanerGroupItem item = weakItem.Target as CleanerGroupItem;
                if (item != null)
                    aItems.Add(item);
            }
            return aItems;
        }
    }
}
