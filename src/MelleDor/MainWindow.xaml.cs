/*
 * Login window of the launcher. On construction it loads the embedded configuration and, if
 * remembered, fills in the saved credentials; once loaded it shows the assembly version and runs
 * the update check. A login posts username and password to the configured auth endpoint and
 * accepts the user when the response's plevel is above zero. It then stores or clears the
 * credentials according to the remember checkbox and replaces this window with NewsWindow.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace MelleDor
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // AppConfig reads only the embedded resource and throws on failure, which stops the
            // window from being constructed. The login request below uses AppConfigWrapper
            // instead, which prefers an AppConfig.json file next to the executable.
            AppConfig.LoadConfig();
            // This must follow InitializeComponent, which creates the text boxes and the checkbox
            // it fills.
            LoadLoginData(); // Lade die gespeicherten Anmeldedaten
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hole die Assembly-Version
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            VersionTextBlock.Text = $"Version {version}";
            
            try
            {
                // Prüfe auf Updates
                var updateAvailable = await LauncherUpdater.CheckForUpdatesAsync(this);
                // True means ApplyUpdate replaced the executable and the user postponed the
                // restart; shutting down keeps this process from running on after the swap.
                if (updateAvailable)
                {
                    // Zeige ein Erfolgs-Messagebox
                    MessageBox.Show("Das Update wurde erfolgreich installiert. Der Launcher wird neu gestartet.", "Update abgeschlossen", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Beende den Launcher (Update wurde installiert, es wird ein neuer Start benötigt)
                    Application.Current.Shutdown();
                }
                else
                {
                    // Kein Update verfügbar
                    Console.WriteLine("Launcher ist auf dem neuesten Stand.");
                }
            }
            catch (Exception ex)
            {
                // CheckForUpdatesAsync catches its own errors, so this mainly guards failures
                // thrown before its try block, such as loading the configuration.
                MessageBox.Show("Ein Fehler ist beim Überprüfen auf Updates aufgetreten: " + ex.Message, "Update-Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Speichern der Login-Daten
            var username = UsernameTextBox.Text;
            var password = PasswordBox.Password;

            // Login-Überprüfung
            if (await IsValidLoginAsync(username, password))
            {
                // Falls "Angemeldet bleiben" angehakt ist, Login-Daten speichern
                if (RememberMeCheckBox.IsChecked == true)
                {
                    // SaveLoginData also sets RememberMe, which is true on this path, so
                    // LoadLoginData fills the fields on the next start.
                    SaveLoginData(username, PasswordBox.Password); // Passwort wird geschützt gespeichert (Properties/Settings.cs)
                }
                else
                {
                    ClearLoginData();
                }

                // NewsWindow öffnen
                var newsWindow = new NewsWindow();
                newsWindow.Show();
                this.Close();
            }
            else
            {
                MessageBox.Show("Ungültige Anmeldeinformationen. Bitte überprüfen Sie Benutzername und Passwort.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Login-Validierung
        private async Task<bool> IsValidLoginAsync(string username, string password)
        {
            var config = AppConfigWrapper.LoadConfigAsObject();
            // For example, BaseUrl "B" and Auth "/login" give "B/login"; the body is form-encoded
            // as username and password fields.
            var url = config.BaseUrl + config.Endpoints.Auth;
            var loginData = new Dictionary<string, string>
            {
                { "username", username },
                { "password", password }
            };

            using (var client = new HttpClient())
            {
                // Everything inside this try, including ValidateUser, turns network errors,
                // non-success status codes and unparsable responses into false instead of throwing
                // to the click handler.
                try
                {
                    var content = new FormUrlEncodedContent(loginData);
                    var response = await client.PostAsync(url, content);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        return ValidateUser(responseContent);
                    }
                    else
                    {
                        Console.WriteLine($"Fehler beim Abrufen der Daten: {response.StatusCode}");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Ein Fehler ist aufgetreten: " + ex.Message);
                    return false;
                }
            }
        }

        private static bool ValidateUser(string responseContent)
        {
            var jsonResponse = JObject.Parse(responseContent);
            int plevel = jsonResponse["plevel"].Value<int>();

            Properties.Settings.Default.Plvl = plevel;

            // The level is stored before the check, so a rejected login with plevel 0 still
            // overwrites Plvl; plevel 3 passes, while 0 or -1 fails.
            return plevel > 0;
        }
        
        private void SaveLoginData(string username, string password)
        {
            Properties.Settings.Default.Username = username;
            Properties.Settings.Default.Password = password;
            // This is always true here, since the only caller runs when the checkbox is ticked.
            Properties.Settings.Default.RememberMe = RememberMeCheckBox.IsChecked == true;
            Properties.Settings.Default.Save();
        }
        
        private void LoadLoginData()
        {
            // The fields stay empty unless a previous login ticked the remember checkbox;
            // ClearLoginData resets this flag together with the credentials.
            if (Properties.Settings.Default.RememberMe)
            {
                UsernameTextBox.Text = Properties.Settings.Default.Username;
                PasswordBox.Password = Properties.Settings.Default.Password;
                RememberMeCheckBox.IsChecked = Properties.Settings.Default.RememberMe;
            }
        }

        private void ClearLoginData()
        {
            Properties.Settings.Default.Username = string.Empty;
            Properties.Settings.Default.Password = string.Empty;
            Properties.Settings.Default.RememberMe = false;
            Properties.Settings.Default.Save();
        }
    }
}
