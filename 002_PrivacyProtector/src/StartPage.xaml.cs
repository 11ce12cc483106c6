/*
 * Builds the start page's statistics table when the control loads and keeps its trial lock overlay
 * current. For each statistic type whose licensed feature is on, UserControl_Loaded adds one grid
 * row: a striped background, a description, an optional data size and a file count. If any shown
 * row has files, the statistics panel is shown; otherwise the scan-system prompt is. The lock
 * overlay is set on load and again whenever AshInetHelper raises its license change event.
 * Clicking the lock opens a buy-now page, and the delete button clears the statistics before
 * issuing the start page command.
 */
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using PrivacyProtector.classes;
using PrivacyProtector.classes.utils;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PrivacyProtector
{
    /// <summary>
    /// Interaction logic for StartPage.xaml
    /// </summary>
    public partial class StartPage : UserControl
    {
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public StartPage()
        {
            InitializeComponent();
            // Subscribes to a static event, so a license change while the page exists re-runs the
            // trial lock check without a reload.
            AshInetHelper.OnAshInetLicenseChange += AshInetHelper_OnAshInetLicenseChange;
        }
        ~StartPage()
        {
            AshInetHelper.OnAshInetLicenseChange -= AshInetHelper_OnAshInetLicenseChange;
        }

        private void AshInetHelper_OnAshInetLicenseChange()
        {
            updateTrialHandling();
        }

        private void ScanSystemButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.HandleMainCommand(MainCommands.menu_cleansystem);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info("StartPage - reset statistics called");
            // The statistics are reset before the start page command is issued, so that command
            // acts on the cleared values.
            MainWindow.Instance.GetStatisticsManager().ResetStatistic();
            MainWindow.Instance.HandleMainCommand(MainCommands.menu_startpage);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            StatisticsManager stat = MainWindow.Instance.GetStatisticsManager();
            PPApp.FeaturesStruct features = PPApp.Instance.Features;

            // Only file counts decide this: a type with a nonzero data size but zero files does
            // not make the statistics panel visible.
            bool hasData = false;
            // Counts only the rows actually added, so a skipped type leaves no gap: if the second
            // enum value is unlicensed, the third one lands in grid row 1.
            int rowIndex = 0;
            foreach (StatisticsManager.StatisticType type in Enum.GetValues(typeof(StatisticsManager.StatisticType)))
            {
                // Check feature usage via license
                if (type.Equals(StatisticsManager.StatisticType.st_decrypt_files) && features.bEnableDecrpt == 0)
                    continue;
                if (type.Equals(StatisticsManager.StatisticType.st_burn_files) && features.bEnableEncryptAndBurn == 0)
                    continue;
                if (type.Equals(StatisticsManager.StatisticType.st_clean_system) && features.bEnableCleanSystem == 0)
                    continue;
                if (type.Equals(StatisticsManager.StatisticType.st_delete_files) && features.bEnableSecureDelete == 0)
                    continue;
                if (type.Equals(StatisticsManager.StatisticType.st_encrypt_files) && features.bEnableDecrpt == 0)
                    continue;
                if (type.Equals(StatisticsManager.StatisticType.st_mail_files) && features.bEnableEncryptAndMail == 0)
                    continue;

                // Both values come from the same StatisticsManager instance that the delete button
                // resets.
                Int64 fileCount = stat.GetFileCountValue(type);
                hasData |= fileCount > 0;
                Int64 dataSize = stat.GetDataSizeValue(type);
                
                Rectangle rect = new Rectangle();
                Grid.SetRow(rect, rowIndex);
                Grid.SetColumnSpan(rect, 3); // adjust if more columns are displayed
                // Stripes alternate by visible row: rows 0, 2 and 4 get the active brush, and rows
                // 1 and 3 get the inactive one.
                if (rowIndex % 2 == 0)
                {
                     rect.Fill = (Brush)MainWindow.Instance.loadResource("StepperItemBackgroundActive"); 
                }
                else
                {
                    rect.Fill = (Brush)MainWindow.Instance.loadResource("StepperItemBackgroundInActive");
                }
                // A low opacity keeps the brush a faint band behind the text.
                rect.Opacity = 0.15;
                // The rectangle is added before the labels of its row, so the labels draw on top
                // of it.
                dataGrid.Children.Add(rect);

                Label desc = new Label();
                desc.Content = stat.GetStatisticTypeDescription(type, desc);
                desc.HorizontalAlignment = HorizontalAlignment.Left;
                desc.Style = (Style)MainWindow.Instance.loadResource("LabelStyleWizardContentTitle");
                Grid.SetRow(desc, rowIndex);
                dataGrid.Children.Add(desc);

                // The file count goes in column 2 and is always shown, even when it is 0.
                Label count = new Label();
                count.Content = fileCount.ToString();
                count.HorizontalAlignment = HorizontalAlignment.Right;
                count.Style = (Style)MainWindow.Instance.loadResource("LabelStyleWizardContentTitle");
                Grid.SetRow(count, rowIndex);
                Grid.SetColumn(count, 2);
                dataGrid.Children.Add(count);
                
                // Column 1 stays empty for a type with no recorded bytes, instead of showing a
                // zero size.
                if (dataSize > 0)
                {
                    Label size = new Label();
                    String sizeStr = "";
                    String typeStr = "";
                    // The helper fills the number and the unit through the ref strings, and they
                    // are joined with no separator between them.
                    common.bytesToDisplayData(dataSize, ref sizeStr, ref typeStr);
                    size.Content = sizeStr + typeStr;
                    size.HorizontalAlignment = HorizontalAlignment.Right;
                    size.Style = (Style)MainWindow.Instance.loadResource("LabelStyleWizardContentTitle");
                    Grid.SetRow(size, rowIndex);
                    Grid.SetColumn(size, 1);
                    dataGrid.Children.Add(size);
                }

                rowIndex++;
            }

            // The images follow their panels, so exactly one of the two groups is visible.
            StatisticsObject.Visibility = hasData ? Visibility.Visible : Visibility.Collapsed;
            StatisticsImage.Visibility = StatisticsObject.Visibility;
            ScanSystemObject.Visibility = hasData ? Visibility.Collapsed : Visibility.Visible;
            ScanSystemImage.Visibility = ScanSystemObject.Visibility;

            securityKeyControl.Visibility = PPApp.Instance.Features.bEnableSecurityKey != 0 ? Visibility.Visible : Visibility.Collapsed;

            // Called here as well because the license event only fires on a change, not for the
            // state that already exists at load.
            updateTrialHandling();
        }

        private void updateTrialHandling()
        {
            // The lock is tied to the clean-system command. When that command is disabled after
            // the trial, the overlay covers the scan button and blurs it.
            if (MainWindow.Instance.IsControlDisabledAfterTrial(MainCommands.menu_cleansystem))
            {
                LockRectangle.Visibility = Visibility.Visible;
                LockImage.Visibility = Visibility.Visible;
                ScanNowButton.Effect = new System.Windows.Media.Effects.BlurEffect();
            }
            else
            {
                // The overlay and the blur are both cleared, so a license that becomes valid again
                // removes the lock.
                LockRectangle.Visibility = Visibility.Collapsed;
                LockImage.Visibility = Visibility.Collapsed;
                ScanNowButton.Effect = null;
            }
        }

        private void LockRectangleDown(object sender, MouseButtonEventArgs e)
        {
            // The query-style argument tells the buy-now call which place the request came from.
            AshInetHelper.ExecuteAshInetMenuIdBuyNow("x-pos=buynow_side_bar_lock_trial_finished");
        }
    }
}
