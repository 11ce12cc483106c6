// Stand-in for the maker's WPF toolkit (Common): the interfaces and delegates of its wizard frame.
using System.Windows;

namespace Common
{
    /// <summary>A page of a wizard; Next and Prev link the pages.</summary>
    public interface IWizardPage
    {
        /// <summary>Asked before the wizard moves on (nextPage true) or back; false keeps the page.</summary>
        bool CanLeavePage(bool nextPage);
        string HelpTopic { get; }
        IWizardPage Next { get; set; }
        IWizardPage Prev { get; set; }
        /// <summary>Called when the page becomes the current one, before its slide-in.</summary>
        void OnEnter(bool nextPage);
        /// <summary>Called when the page's slide-in has finished.</summary>
        void OnEntered(bool nextPage);
        void OnLeave(bool nextPage);
    }

    /// <summary>The button bar under a wizard's pages.</summary>
    public interface INavigationControl
    {
        event RoutedEventHandler AbortClick;
        event RoutedEventHandler NextClick;
        event RoutedEventHandler PrevClick;
        event Wizard.Delegates.HelpClickHandler HelpClick;
        string NextButtonText { set; }
        bool AbortButtonVisible { set; }
        bool PreviousButtonEnabled { set; }
        bool NextButtonEnabled { set; }
        string HelpTopic { set; }
        Visibility Visibility { get; set; }
    }
}

namespace Common.Wizard.Interfaces
{
    public interface IWizard
    {
        INavigationControl NavigationControl { get; }
        /// <summary>Moves on as the Next button does.</summary>
        void NextPage();
    }
}

namespace Common.Wizard.Delegates
{
    public delegate void HelpClickHandler(object sender, string helpTopic);
    public delegate void AbortClickHandler(object sender, IWizardPage currentPage);
}
