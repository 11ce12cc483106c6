using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace PrivacyProtector
{
    /// <summary>
    /// The head of a wizard page: which step of how many, and what the step is for.
    /// </summary>
    public partial class StepControl : UserControl
    {
        public StepControl()
        {
            InitializeComponent();
        }

        public void setStep(int nPage, int nTotal)
        {
            StepLabel.Text = Lang._("PrivacyProtector.StepControl.Step", "Step %PAGE% of %TOTAL%")
                .Replace("%PAGE%", nPage.ToString()).Replace("%TOTAL%", nTotal.ToString());
        }

        public string StepDescription
        {
            set { DescriptionLabel.Text = value; }
        }
    }
}
