/*
 * The caller sets the properties, and Window_Loaded reads them all once: it fills the texts and
 * icon, reveals the optional folder link and check box, and builds one button per entry in
 * Buttons. Before the buttons are built, ButtonClicked gets a fallback value. Each button
 * overwrites that value with its own type and closes the dialog through DialogResult, so the
 * caller reads ButtonClicked after ShowDialog returns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace PrivacyProtector
{
    /// <summary>
    /// The program's own message box: caption, text, an icon, the buttons asked for, and on request
    /// a check box and a link that opens a folder. Set the properties before showing it.
    /// </summary>
    public partial class PrivacyProtectorMessageBox : Common.ChromelessWindow
    {
        public enum MessageBoxButton { Ok, Cancel, Abort, Retry, Ignore, Yes, No, Continue }

        public enum MessageBoxIcon { Information, Error, Question, Warning }

        public string Caption { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Declared with new, so it hides Window.Icon; setting Icon through a plain Window
        /// reference reaches the window's image icon instead.
        /// </summary>
        public new MessageBoxIcon Icon { get; set; }
        public List<MessageBoxButton> Buttons { get; set; }
        public string CheckBoxContent { get; set; }
        /// <summary>
        /// When non-null, the open-folder link is shown, and a click hands this value to the main
        /// window.
        /// </summary>
        public Peru.Uri OpenFolderUri { get; set; }

        /// <summary>
        /// Goes straight to the check box, so it can be set before showing and read afterwards; the
        /// indeterminate state reads as false.
        /// </summary>
        public bool CheckBoxIsChecked
        {
            get { return OptionCheckBox.IsChecked == true; }
            set { OptionCheckBox.IsChecked = value; }
        }

        /// <summary>
        /// A box closed without a button reports Cancel if it has one, else its last button.
        /// </summary>
        public MessageBoxButton ButtonClicked { get; private set; }

        public PrivacyProtectorMessageBox()
        {
            // Created before anything else, so callers can Add buttons without a null check.
            Buttons = new List<MessageBoxButton>();
            InitializeComponent();
            Init();
            Resizable = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Caption;
            CaptionLabel.Text = Caption;
            MessageLabel.Text = Message;
            // Error, warning and question each get their own symbol; Information and any other
            // value show "i".
            IconLabel.Text = Icon == MessageBoxIcon.Error ? "\u2716" : Icon == MessageBoxIcon.Warning ? "!" : Icon == MessageBoxIcon.Question ? "?" : "i";

            if (OpenFolderUri != null)
            {
                OpenFolderText.Text = Lang._("PrivacyProtector.MessageBox.OpenFolder", "Open folder");
                OpenFolderLabel.Visibility = Visibility.Visible;
            }
            // Only null keeps the check box hidden; an empty string shows a box with no text.
            if (CheckBoxContent != null)
            {
                OptionCheckBox.Content = CheckBoxContent;
                OptionCheckBox.Visibility = Visibility.Visible;
            }

            // For example, {Yes, No} falls back to No and {Ok, Cancel} to Cancel; with no buttons,
            // ButtonClicked keeps the enum default, Ok.
            if (Buttons.Count > 0)
                ButtonClicked = Buttons.Contains(MessageBoxButton.Cancel) ? MessageBoxButton.Cancel : Buttons[Buttons.Count - 1];
            foreach (MessageBoxButton type in Buttons)
            {
                // The foreach variable is captured per iteration, so each handler records its own
                // button type.
                Button button = new Button { Content = GetButtonText(type), MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
                // Only the first button built becomes the default, so Enter triggers it.
                button.IsDefault = ButtonPanel.Children.Count == 0;
                button.Click += (s, args) => {
                    ButtonClicked = type;
                    // Setting DialogResult closes the window; this works only because the box is
                    // shown with ShowDialog.
                    DialogResult = true;
                };
                ButtonPanel.Children.Add(button);
            }
        }

        private static string GetButtonText(MessageBoxButton type)
        {
            switch (type)
            {
                case MessageBoxButton.Ok: return Lang._("PrivacyProtector.MessageBox.Ok", "OK");
                case MessageBoxButton.Cancel: return Lang._("PrivacyProtector.MessageBox.Cancel", "Cancel");
                case MessageBoxButton.Abort: return Lang._("PrivacyProtector.MessageBox.Abort", "Abort");
                case MessageBoxButton.Retry: return Lang._("PrivacyProtector.MessageBox.Retry", "Retry");
                case MessageBoxButton.Ignore: return Lang._("PrivacyProtector.MessageBox.Ignore", "Ignore");
                case MessageBoxButton.Yes: return Lang._("PrivacyProtector.MessageBox.Yes", "Yes");
                case MessageBoxButton.No: return Lang._("PrivacyProtector.MessageBox.No", "No");
                // Continue, and any value not listed above.
                default: return Lang._("PrivacyProtector.MessageBox.Continue", "Continue");
            }
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.OpenFolder(OpenFolderUri);
        }

        /// <summary>
        /// Shows the box modally over owner.
        /// </summary>
        public void ShowDialog(Window owner)
        {
            Owner = owner;
            // The owner must be set before ShowDialog, so the box stays above that window.
            ShowDialog();
        }
    }
}
