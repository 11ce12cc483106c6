// Stand-in for the maker's WPF toolkit (Common): its wizard frame.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.Wizard.Delegates;
using Common.Wizard.Interfaces;

namespace Common.Wizard
{
    /// <summary>
    /// Shows the current page above the navigation control. Next and Back ask the page
    /// CanLeavePage, call its OnLeave and play the out storyboard; then the linked page is shown,
    /// gets OnEnter, the in storyboard plays and the page gets OnEntered. The storyboards play on
    /// the page's host, a Border with a TranslateTransform.
    /// </summary>
    public class DefaultWizard : UserControl, IWizard
    {
        private readonly Grid m_grid = new Grid();
        private readonly Border m_pageHost = new Border { RenderTransform = new TranslateTransform() };
        private INavigationControl m_navigationControl;
        private IWizardPage m_currentPage;
        private bool m_bStarted;
        private bool m_bMoving;
        private bool m_bNextPending;

        public event HelpClickHandler HelpClick;
        public event AbortClickHandler AbortClick;

        public Storyboard SbNextIn { get; set; }
        public Storyboard SbPrevIn { get; set; }
        public Storyboard SbNextOut { get; set; }
        public Storyboard SbPrevOut { get; set; }

        public DefaultWizard()
        {
            m_grid.RowDefinitions.Add(new RowDefinition());
            m_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            m_grid.Children.Add(m_pageHost);
            Content = m_grid;
        }

        /// <summary>Must be a UIElement; it is shown under the page.</summary>
        public INavigationControl NavigationControl
        {
            get { return m_navigationControl; }
            set
            {
                if (m_navigationControl != null)
                {
                    m_navigationControl.NextClick -= navigation_NextClick;
                    m_navigationControl.PrevClick -= navigation_PrevClick;
                    m_navigationControl.AbortClick -= navigation_AbortClick;
                    m_navigationControl.HelpClick -= navigation_HelpClick;
                    m_grid.Children.Remove((UIElement)m_navigationControl);
                }
                m_navigationControl = value;
                if (value != null)
                {
                    value.NextClick += navigation_NextClick;
                    value.PrevClick += navigation_PrevClick;
                    value.AbortClick += navigation_AbortClick;
                    value.HelpClick += navigation_HelpClick;
                    Grid.SetRow((UIElement)value, 1);
                    m_grid.Children.Add((UIElement)value);
                }
                updateNavigation();
            }
        }

        /// <summary>
        /// The first page set is the start page and gets OnEnter(true) and OnEntered(true). Setting
        /// another page before any navigation only shows it, without those calls: such a page does
        /// its own setup when it is loaded.
        /// </summary>
        public IWizardPage CurrentPage
        {
            get { return m_currentPage; }
            set
            {
                showPage(value);
                if (!m_bStarted && value != null)
                {
                    m_bStarted = true;
                    value.OnEnter(true);
                    value.OnEntered(true);
                }
            }
        }

        /// <summary>Called while a page slides in, it moves on when the slide ends.</summary>
        public void NextPage()
        {
            if (m_bMoving)
                m_bNextPending = true;
            else
                move(true);
        }

        private void move(bool bNext)
        {
            IWizardPage page = m_currentPage;
            if (m_bMoving || page == null)
                return;
            IWizardPage target = bNext ? page.Next : page.Prev;
            if (target == null || !page.CanLeavePage(bNext))
                return;
            page.OnLeave(bNext);
            m_bMoving = true;
            m_bStarted = true;
            play(bNext ? SbNextOut : SbPrevOut, () =>
            {
                showPage(target);
                target.OnEnter(bNext);
                play(bNext ? SbNextIn : SbPrevIn, () =>
                {
                    m_bMoving = false;
                    target.OnEntered(bNext);
                    if (m_bNextPending)
                    {
                        m_bNextPending = false;
                        move(true);
                    }
                });
            });
        }

        private void play(Storyboard storyboard, Action done)
        {
            if (storyboard == null)
            {
                done();
                return;
            }
            // A storyboard from resources is frozen; its copy can take the Completed handler.
            Storyboard copy = storyboard.Clone();
            copy.Completed += (sender, e) => done();
            copy.Begin(m_pageHost);
        }

        private void showPage(IWizardPage page)
        {
            m_currentPage = page;
            m_pageHost.Child = (UIElement)page;
            updateNavigation();
        }

        private void updateNavigation()
        {
            if (m_navigationControl == null || m_currentPage == null)
                return;
            m_navigationControl.PreviousButtonEnabled = m_currentPage.Prev != null;
            m_navigationControl.NextButtonText = m_currentPage.Next != null ? "Next" : "Finish";
            m_navigationControl.NextButtonEnabled = true;
            m_navigationControl.HelpTopic = m_currentPage.HelpTopic;
            // Shown by the program only while a page's work runs.
            m_navigationControl.AbortButtonVisible = false;
        }

        private void navigation_NextClick(object sender, RoutedEventArgs e)
        {
            move(true);
        }

        private void navigation_PrevClick(object sender, RoutedEventArgs e)
        {
            move(false);
        }

        private void navigation_AbortClick(object sender, RoutedEventArgs e)
        {
            if (AbortClick != null)
                AbortClick(this, m_currentPage);
        }

        private void navigation_HelpClick(object sender, string sHelpTopic)
        {
            if (HelpClick != null)
                HelpClick(this, sHelpTopic);
        }
    }
}
