/*
 * Wraps the wizard's Cancel, Next, Previous and Help buttons in a user control that implements
 * INavigationControl. Each button click becomes an interface event, and button text, visibility
 * and enabled state are exposed as properties. Every click handler raises its event with this
 * control as sender. Help also passes a topic string built from the constructor's fixed prefix and
 * the HelpTopic a page sets.
 */
using Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PrivacyProtector 
{
    /// <summary>
    /// Interaction logic for NavigationControl.xaml
    /// </summary>
    public partial class NavigationControl : UserControl, INavigationControl
    {
        public NavigationControl(string sHelpTopicPrefix)
        {
            InitializeComponent();
            
            // The prefix is stored once here and is put in front of every help topic this control
            // reports.
            HelpTopicPrefix = sHelpTopicPrefix;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // The event is raised only when a handler is attached. Handlers get this control as
            // sender and null as the event arguments.
            if(AbortClick != null)
                AbortClick (this, null);
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if(NextClick != null)
                NextClick(this, null);
        }

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            if(PrevClick != null)
                PrevClick(this, null);
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // The topic passed is the prefix followed by HelpTopic, so prefix "A." and topic "B"
            // give "A.B". A null HelpTopic concatenates as an empty string.
            if(HelpClick != null)
                HelpClick(this, HelpTopicPrefix + HelpTopic);            
        }
        
        #region INavigationControl Members

        public event RoutedEventHandler AbortClick;

        public string NextButtonText 
        {
            get { return ""; }
            set { NextButton.Content = value; }
        }

        public event RoutedEventHandler NextClick;
        public event RoutedEventHandler PrevClick;
        public event Common.Wizard.Delegates.HelpClickHandler HelpClick;
        

        public bool PreviousButtonVisible 
        {
            // Visibility.Hidden keeps the button's layout space, so the other buttons do not shift
            // when it is hidden.
            set { PrevButton.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public bool AbortButtonVisible 
        {
            set { CancelButton.Visibility = value ? Visibility.Visible : Visibility.Hidden ; }
        }

        public bool PreviousButtonEnabled 
        {
            get { return PrevButton.IsEnabled; }
            set { PrevButton.IsEnabled = value; }
        }

        public string PreviousButtonText 
        {
            get { return ""; }
            set { PrevButton.Content = value; }
        }

        public string HelpTopic { get; set; }

        public string HelpTopicPrefix { get; set; }


        public bool NextButtonEnabled 
        {
            get { return NextButton.IsEnabled; }
            set { NextButton.IsEnabled = value; }
        }

        public bool HelpButtonEnabled 
        {
            get { return HelpButton.IsEnabled; }
            set { HelpButton.IsEnabled = value; }
        }

        public bool AbortButtonEnabled 
        {
            get { return true; }
            set { /* not implemented */ }
        }

        /// <summary>
        /// This is an explicit interface implementation that forwards to the control's own
        /// Visibility, so hiding it through the interface hides the whole button bar.
        /// </summary>
        System.Windows.Visibility INavigationControl.Visibility 
        {
            get { return this.Visibility; }
            set { this.Visibility = value; }
        }
        
        #endregion
    }
}
