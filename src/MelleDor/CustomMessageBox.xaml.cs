/*
 * A confirmation dialog showing a message with accept and decline buttons. Accepting disables both
 * buttons, steps its own progress bar and text from 0 to 100 percent and then closes, while
 * declining closes at once. IsAccepted tells the opener which button ended the dialog.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace MelleDor
{
    public partial class CustomMessageBox : Window
    {
        public bool IsAccepted { get; private set; }

        public CustomMessageBox(string message)
        {
            InitializeComponent();
            MessageTextBlock.Text = message;
        }

        /// <summary>
        /// Dispatcher.Invoke lets this be called from any thread; on the UI thread it runs the
        /// update directly.
        /// </summary>
        public void UpdateProgress(double progress, string status)
        {
            // UI Update im UI-Thread ausführen
            this.Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = progress;
                MessageTextBlock.Text = status;
            });
        }

        private async void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            IsAccepted = true;
            AcceptButton.IsEnabled = false;
            DeclineButton.IsEnabled = false;

            try
            {
                // Simuliertes Update
                await PerformUpdateAsync();
                this.Close();
            }
            catch
            {
                // The buttons are re-enabled so the user can retry or decline after an error,
                // while IsAccepted stays true.
                AcceptButton.IsEnabled = true;
                DeclineButton.IsEnabled = true;
                MessageBox.Show("Ein Fehler ist beim Download aufgetreten.");
            }
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            IsAccepted = false;
            this.Close();
        }

        private async Task PerformUpdateAsync()
        {
            // The loop takes 101 steps of 50 ms each, so about five seconds pass before the dialog
            // closes.
            for (int i = 0; i <= 100; i++)
            {
                // Verwende die UpdateProgress-Methode für UI-Updates
                UpdateProgress(i, $"Heruntergeladen: {i}%");
                await Task.Delay(50); // Simuliert Fortschritt
            }
        }
    }
}
