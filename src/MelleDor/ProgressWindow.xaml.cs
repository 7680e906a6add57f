/*
 * Shows download progress; UpdateProgress runs both updates through Dispatcher.Invoke, so it can
 * be called from background threads.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelleDor
{
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        // Diese Methode wird für UI-Updates verwendet.
        public void UpdateProgress(double progress)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = progress;
                // With the 0.0 format, a value of 7 shows as 7.0% and 12.34 as 12.3%.
                ProgressText.Text = $"{progress:0.0}% abgeschlossen";
            });
        }
    }
}
