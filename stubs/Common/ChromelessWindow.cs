// Stand-in for the maker's WPF toolkit (Common): a window without system chrome.
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace Common
{
    /// <summary>
    /// A window without title bar and frame. It is moved by dragging its background and, when
    /// Resizable, sized at an invisible border ResizeBorderSize pixels wide.
    /// </summary>
    public class ChromelessWindow : Window
    {
        private readonly WindowChrome m_chrome = new WindowChrome { CaptionHeight = 0, GlassFrameThickness = new Thickness(0) };

        /// <summary>Removes the system chrome; derived windows call it after InitializeComponent.</summary>
        public void Init()
        {
            WindowStyle = WindowStyle.None;
            WindowChrome.SetWindowChrome(this, m_chrome);
            MouseLeftButtonDown += (sender, e) => DragMove();
        }

        public double ResizeBorderSize
        {
            get { return m_chrome.ResizeBorderThickness.Left; }
            set { m_chrome.ResizeBorderThickness = new Thickness(value); }
        }

        public bool Resizable
        {
            get { return ResizeMode != ResizeMode.NoResize; }
            set { ResizeMode = value ? ResizeMode.CanResize : ResizeMode.NoResize; }
        }

        /// <summary>The window opens centred over parent (its size is known only when shown).</summary>
        public void CenterOnParent(Window parent)
        {
            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>Shows the window modally over parent; true when it was closed with DialogResult true.</summary>
        public bool ShowModal(Window parent)
        {
            Owner = parent;
            return ShowDialog() == true;
        }
    }
}
