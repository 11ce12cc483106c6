/*
 * Turns a strength value from the encoder object into a bar level, a bar colour and a localized
 * word. SetStrength is the only entry point and may be called at any time; each call overwrites
 * what the previous call showed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ash_Lang2.Interop;
using PrivacyProtector.Interop.classes;

namespace PrivacyProtector
{
    /// <summary>
    /// A bar of four steps and a word for the strength of the chosen password or key.
    /// </summary>
    public partial class PasswordStrengthControl : UserControl
    {
        public PasswordStrengthControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ppsNone shows no strength at all.
        /// </summary>
        public void SetStrength(PPEncoderObject.PassStrength strength)
        {
            // Hidden rather than Collapsed, so the control keeps its layout space and the page
            // does not shift when a strength first appears.
            Visibility = strength == PPEncoderObject.PassStrength.ppsNone ? Visibility.Hidden : Visibility.Visible;
            // The bar takes the enum's numeric value plus one, so the order of the strength
            // members decides how far it fills.
            StrengthBar.Value = (int)strength + 1;
            // ppsNone matches no case, so the label and colour keep whatever the previous call
            // set; they are not seen while the control is hidden.
            switch (strength)
            {
                case PPEncoderObject.PassStrength.StrengthWeak:
                    StrengthLabel.Text = Lang._("PrivacyProtector.PasswordStrength.Weak", "Weak");
                    StrengthBar.Foreground = Brushes.Red;
                    break;
                case PPEncoderObject.PassStrength.StrengthMedium:
                    StrengthLabel.Text = Lang._("PrivacyProtector.PasswordStrength.Medium", "Medium");
                    StrengthBar.Foreground = Brushes.Orange;
                    break;
                case PPEncoderObject.PassStrength.StrengthGood:
                    StrengthLabel.Text = Lang._("PrivacyProtector.PasswordStrength.Good", "Good");
                    StrengthBar.Foreground = Brushes.YellowGreen;
                    break;
                case PPEncoderObject.PassStrength.StrengthBest:
                    StrengthLabel.Text = Lang._("PrivacyProtector.PasswordStrength.Best", "Very good");
                    StrengthBar.Foreground = Brushes.Green;
                    break;
            }
        }
    }
}
