using System.Windows.Controls;

namespace PrivacyProtector.wizard.classes.ScanTreeview
{
    /// <summary>
    /// An item of a tree of scan results, as ICleanerScanTreeviewEventListener reports it.
    /// </summary>
    public class CleanerScanTreeviewItem : TreeViewItem
    {
    }
}
