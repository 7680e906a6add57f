/*
 * Drives the launcher's main window. It fetches news and patch notes as JSON from the forum URL in
 * the app config and renders each list as an HTML page in a browser control. A start click writes
 * registry and launcher settings, then either launches the game at once or hands the folder to
 * PatchLogic, whose DownloadFinished event returns through OnDownloadFinished to record success
 * and launch. IsDownloadFinished is the flag these paths share, and the game-folder dialog resets
 * it. PatchLogic reports back through the public progress, status and error methods, and a
 * three-second timer blanks ordinary status messages while errors stay visible in red.
 */
using System;
using System.Text.Json;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Net;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using MelleDor.logic;
using System.Windows.Forms;





namespace MelleDor
{
    /// <summary>
    /// Interaktionslogik für NewsWindow.xaml
    /// </summary>
    public partial class NewsWindow : Window
    {
        /// <summary>
        /// One-shot timer: UpdateStatus starts it and ClearStatusText stops it on its first tick,
        /// so each normal message is blanked about three seconds later, while ShowError stops it so
        /// error text stays.
        /// </summary>
        private DispatcherTimer _statusTimer;
        public bool IsDownloadFinished { get; set; }
        /// <summary>
        /// The instance that StartButton_Click patches through; it is built with this window, and
        /// its DownloadFinished event is subscribed in the constructor.
        /// </summary>
        public PatchLogic PatchLogic { get; set; }
        

        public NewsWindow()
        {
            InitializeComponent();
            // Subscribing right after creation means a patch started from the start button reports
            // back to OnDownloadFinished.
            PatchLogic = new PatchLogic(this);
            PatchLogic.DownloadFinished += OnDownloadFinished;
            // Both loaders are async void, so each runs until its first await and returns; the
            // window opens while the requests are in flight, and their failures surface only as
            // status text.
            LoadNews();
            LoadPatchNotes();
            // Plvl must be above 1 for the tools button to be shown; otherwise its visibility is
            // left as it is.
            if (Properties.Settings.Default.Plvl > 1)
            {
                DownloadToolsButton.Visibility = Visibility.Visible;
            }


            // Timer für temporäre Status-Meldungen
            _statusTimer = new DispatcherTimer();
            _statusTimer.Interval = TimeSpan.FromSeconds(3); // 3 Sekunden
            _statusTimer.Tick += ClearStatusText;


        }
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            string gameDirectory = Properties.Settings.Default.GameDirectory;
            // The registry key and launcher settings are written on every click, before the
            // branch, so both the direct launch and the patch path start from them.
            RegistryManager.EnsureRegistryKeyExists(gameDirectory);
            // ChosenPort must hold an integer string, as ServerComboBox_SelectionChanged stores
            // "2595" or "2596"; int.Parse throws otherwise.
            LauncherSettingsManager lsm = new LauncherSettingsManager("203.0.113.10", int.Parse(Properties.Settings.Default.ChosenPort), "2.00.0A");
            lsm.EnsureLauncherSettings(gameDirectory);
            // IsDownloadFinished is set by OnDownloadFinished and reset when the game folder changes.
            // The first click always patches, and after a failed patch the next click patches again.
            if (IsDownloadFinished)
            {
                OpenGame(gameDirectory);
            }
            else 
            {
                // Passed by ref, so InitPatchAndDownload may replace the local path; the click
                // does not wait here, and completion arrives through OnDownloadFinished.
                PatchLogic.InitPatchAndDownload(ref gameDirectory);
            }
        }

        private async void LoadNews()
        {
            try
            {
                

                AppConfigModel appConfig = AppConfigWrapper.LoadConfigAsObject();
                // The URL is a plain concatenation of the forum base and the endpoint, so any
                // separating slash must already be part of one of them.
                string downloadUrl = appConfig.ForumUrl + appConfig.Endpoints.News;

                using (HttpClient client = new HttpClient())
                {
                    
                    client.DefaultRequestHeaders.AcceptCharset.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("utf-8"));
                    // GetStringAsync throws on a non-success status code; that, a JSON error or a
                    // failure inside ConvertJsonToHtml all land in the catch below.
                    string newsJson = await client.GetStringAsync(downloadUrl);
                    string htmlContent = ConvertJsonToHtml(newsJson);

                    // Dispatcher.Invoke runs the navigation on the UI thread, whatever thread the
                    // await resumed on.
                    Dispatcher.Invoke(() => NewsBrowser.NavigateToString(htmlContent));
                }
            }
            catch (Exception)
            {
                
                UpdateStatus("Fehler beim Laden der Nachrichten.");
            }
        }
        /// <summary>
        /// Same flow as LoadNews with the patch-notes endpoint and browser; the two run
        /// independently, so one can fail while the other still shows.
        /// </summary>
        private async void LoadPatchNotes()
        {
            try
            {
                

                AppConfigModel appConfig = AppConfigWrapper.LoadConfigAsObject();
                string downloadUrl = appConfig.ForumUrl + appConfig.Endpoints.PatchNotes;

                using (HttpClient client = new HttpClient())
                {                    
                    client.DefaultRequestHeaders.AcceptCharset.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("utf-8"));
                    string patchNotesJson = await client.GetStringAsync(downloadUrl);
                    string htmlContent = ConvertJsonToHtml(patchNotesJson);

                    Dispatcher.Invoke(() => PatchNotesBrowser.NavigateToString(htmlContent));
                }
            }
            catch (Exception)
            {
                
                UpdateStatus("Fehler beim Laden der Patchnotes.");
            }
        }

        /// <summary>
        /// Expects a JSON array whose items carry topic_title, post_text and topic_time; a missing
        /// field makes the dynamic access throw, and the caller's catch turns that into a status
        /// message. Items appear in array order, each as a title, a date line, the body and a rule.
        /// </summary>
        string ConvertJsonToHtml(string json)
        {
            StringBuilder htmlContent = new StringBuilder();
            htmlContent.Append("<html><head><meta charset='UTF-8'><style>");
            htmlContent.Append("body { font-family: Arial, sans-serif; margin: 20px; }");
            htmlContent.Append("h1, h2 { color: #2c3e50; }");
            htmlContent.Append("p { color: #34495e; }");
            htmlContent.Append("ul { margin-left: 20px; }");
            htmlContent.Append("</style></head><body>");

            // For the JSON literal null this returns null and the foreach throws; an empty array
            // yields a page holding only the style block.
            var newsList = JsonConvert.DeserializeObject<List<dynamic>>(json);
            foreach (var news in newsList)
            {
                
                // Decoding before encoding keeps text that already arrives entity-encoded from
                // being escaped twice: "&amp;" becomes "&" and then "&amp;" again. Raw markup such
                // as "<b>" ends up as visible text. Square brackets pass through unchanged, so the
                // BBCode tags survive for ConvertListsToHtml.
                string title = System.Net.WebUtility.HtmlEncode(System.Net.WebUtility.HtmlDecode(news.topic_title.ToString()));
                string content = System.Net.WebUtility.HtmlEncode(System.Net.WebUtility.HtmlDecode(news.post_text.ToString()));

                // Zeit aus UNIX-Timestamp konvertieren
                long timestamp = news.topic_time;
                // topic_time is read as Unix seconds and shown in local time with the pattern
                // dd.MM.yyyy HH:mm; a value that does not convert to long throws.
                DateTime date = DateTimeOffset.FromUnixTimeSeconds(timestamp).ToLocalTime().DateTime;


                // News-Block erstellen
                htmlContent.Append($"<h2>{title}</h2>");
                htmlContent.Append($"<p><em>{date:dd.MM.yyyy HH:mm}</em></p>"); // Datum in lesbares Format
                // Encoding happens before list conversion, so the ul, li and strong tags added
                // there are the only live markup in the body.
                htmlContent.Append($"<p>{ConvertListsToHtml(content)}</p>"); // Listen konvertieren
                htmlContent.Append("<hr>");
            }

            htmlContent.Append("</body></html>");
            return htmlContent.ToString();
        }

        string ConvertListsToHtml(string text)
        {
            // Only [list], [/list], [*], [b] and [/b] become HTML here. Any other bracket tag stays
            // in the page as literal text.
            text = text.Replace("[list]", "<ul>");
            text = text.Replace("[b]", "<strong>").Replace("[/b]", "</strong>");
            text = text.Replace("[/list]", "</ul>");

            // Runs after the [list] replacements so the lookahead can end an item at the next [*],
            // at </ul> or at the end of the text; Singleline lets an item span line breaks, and
            // the lazy group plus Trim drop surrounding whitespace. Example: "<ul>[*] A [*]
            // B</ul>" becomes "<ul><li>A</li><li>B</li></ul>".
            text = Regex.Replace(text, @"\[\*\]\s*(.*?)\s*(?=\[\*\]|</ul>|$)", match =>
            {
                string listItem = match.Groups[1].Value.Trim();
                return "<li>" + listItem + "</li>";
            }, RegexOptions.Singleline);

            return text;
        }

        public void OpenGame(string gameDirectory)
        {
            
            try
            {

                AppConfigModel appConfig = AppConfigWrapper.LoadConfigAsObject();
                string launcherExePath = Path.Combine(gameDirectory, "ClassicUOLauncher.exe");
                // With no ClientName the path collapses to the game folder itself; File.Exists is
                // false for a directory, so the method ends with the not-found status.
                string gameFilePath = Path.Combine(gameDirectory, appConfig.Other.ClientName ?? "");
                string sJsonPath = Path.Combine(gameDirectory,"ClassicUO", "settings.json");

                if (File.Exists(gameFilePath))
                {

                    try
                    {
                        if (File.Exists(sJsonPath))
                        {
                            // Only an existing settings.json is updated: folder, username, the
                            // password passed through Crypter.Encrypt and the port string are set
                            // on the parsed object, and the whole file is rewritten indented, so
                            // its other keys are kept.
                            dynamic jsonFile = JsonConvert.DeserializeObject(File.ReadAllText(sJsonPath));
                            jsonFile["ultimaonlinedirectory"] = gameDirectory;
                            jsonFile["username"] = Properties.Settings.Default.Username;
                            jsonFile["password"] = Crypter.Encrypt(Properties.Settings.Default.Password);
                            jsonFile["port"] = Properties.Settings.Default.ChosenPort;
                            File.WriteAllText(sJsonPath, JsonConvert.SerializeObject(jsonFile, Newtonsoft.Json.Formatting.Indented));
                        }

                        if (File.Exists(launcherExePath)) 
                        {
                            ProcessStartInfo launcherStartInfo = new ProcessStartInfo();
                            launcherStartInfo.FileName = launcherExePath;
                            launcherStartInfo.WorkingDirectory = gameDirectory;
                            launcherStartInfo.CreateNoWindow = true; // Wichtig: Fenster nicht erstellen
                            launcherStartInfo.UseShellExecute = true;
                            launcherStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                            // The launcher gets one second; if it is still running it is killed,
                            // and the game is started either way.
                            using (Process launcherProcess = Process.Start(launcherStartInfo))
                            {
                                if (!launcherProcess.WaitForExit(1000)) // Maximal 1 Sekunde warten
                                {
                                    launcherProcess.Kill(); // Falls es nicht rechtzeitig beendet, killen
                                }
                            }
                        }
                        
                        // Erstelle die ProcessStartInfo mit Administratorrechten
                        ProcessStartInfo startInfo = new ProcessStartInfo(gameFilePath)
                        {
                            WorkingDirectory = Path.GetDirectoryName(gameFilePath),
                            Verb = "runas" // Fordert Administratorrechte an
                        };

                        // Starte die Anwendung
                        Process.Start(startInfo);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // Any Win32Exception from either Process.Start call maps to this message;
                        // declining the elevation prompt raised by the runas verb is one such
                        // case.
                        ShowError("Fehler: Administratorrechte sind erforderlich, um das Spiel zu starten.");
                        
                    }
                    catch (Exception ex)
                    {
                        ShowError("Fehler beim Starten des Spiels: " + ex.Message);
                    }
                }
                else
                {
                    UpdateStatus("Spiel ausführbare Datei nicht gefunden.");
                    
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the inner try, such as loading the app config, and
                // shows the not-found text with the exception message appended.
                UpdateStatus("Spiel ausführbare Datei nicht gefunden. " + ex.Message);
                
            }
        }


        private void OptionsButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles, so the same button both opens and closes the popup.
            OptionsPopup.IsOpen = !OptionsPopup.IsOpen;
        }

        private void ServerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ServerComboBox.SelectedItem is ComboBoxItem item)
            {
                // Only the items Live and Dev change the port; any other content keeps the stored
                // port, though Settings are saved either way.
                switch (item.Content.ToString())
                {
                    case "Live":
                        Properties.Settings.Default.ChosenPort = "2595";
                        break;
                    case "Dev":
                        Properties.Settings.Default.ChosenPort = "2596";
                        break;
                }
                Properties.Settings.Default.Save();
            }
        }

        private void DownloadToolsButton_Click(object sender, RoutedEventArgs e)
        {
            string gameDirectory = Properties.Settings.Default.GameDirectory;
            // A separate PatchLogic instance, built with this window, runs the tools download for
            // the stored game folder; the window does not subscribe to its DownloadFinished.
            PatchLogic patchLogic = new PatchLogic(this);
            patchLogic.DownloadTools(gameDirectory);
        }

        private void ChangeGameDirectory_Click(object sender, RoutedEventArgs e)
        {

            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Wählen Sie ein neues Spielverzeichnis aus.";
                // On cancel nothing changes; the folder is saved only on OK.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    IsDownloadFinished = false; // der neue Ordner wird beim nächsten Start installiert oder gepatcht
                    Properties.Settings.Default.GameDirectory = dialog.SelectedPath;
                    Properties.Settings.Default.Save();
                    System.Windows.MessageBox.Show("Spielverzeichnis erfolgreich geändert!", "Einstellungen", MessageBoxButton.OK, MessageBoxImage.Information);
                    
                }
            }

        }

        private void OnDownloadFinished(bool isSuccess)
        {
            IsDownloadFinished = isSuccess;
            // On success the game starts at once from the folder stored in Settings, so no second
            // click is needed after patching; on failure only the flag is cleared.
            if (isSuccess) {
                
                string gameDirectory = Properties.Settings.Default.GameDirectory;
                OpenGame(gameDirectory);
            }
        }

        public void UpdateStatus(string message)
        {
            StatusTextBlock.Visibility = Visibility.Visible;
            StatusTextBlock.ClearValue(TextBlock.ForegroundProperty); // nach ShowError wieder in der normalen Farbe
            StatusTextBlock.Text = message;

            // ShowError leaves the timer stopped, so an error remains until the next UpdateStatus
            // replaces it.
            _statusTimer.Start();
        }


        /// <summary>
        /// Clears only the text. Visibility and the foreground colour stay.
        /// </summary>
        private void ClearStatusText(object sender, EventArgs e)
        {
            _statusTimer.Stop();
            StatusTextBlock.Text = string.Empty;
        }

        public void ShowProgressBar()
        {
            PatchProgressBar.Visibility = Visibility.Visible;
            ProgressTextBlock.Visibility = Visibility.Visible;
            // Resetting to zero keeps a new run from showing the previous run's value; the
            // current-file line stays hidden until UpdateCurrentFile.
            PatchProgressBar.Value = 0;
            ProgressTextBlock.Text = "0%";
        }

        public void HideProgressBar()
        {
            // Hidden rather than Collapsed, so the controls keep their layout space.
            PatchProgressBar.Visibility = Visibility.Hidden;
            ProgressTextBlock.Visibility = Visibility.Hidden;
            CurrentFileTextBlock.Visibility = Visibility.Hidden;
        }
        public void UpdateProgressBar(double progress)
        {
            PatchProgressBar.Visibility = Visibility.Visible;
            PatchProgressBar.Value = progress;
            // The method also makes the bar visible, so it works without ShowProgressBar; the text
            // has one decimal in the current culture, so 42.37 gives "42.4%" with that culture's
            // separator.
            ProgressTextBlock.Text = $"{progress:0.0}%";
        }
        public void UpdateCurrentFile(string fileName)
        {
            CurrentFileTextBlock.Text = "Lade herunter: " + fileName;
            CurrentFileTextBlock.Visibility = Visibility.Visible;
        }

        public void ShowError(string message)
        {
            PatchProgressBar.Visibility = Visibility.Hidden;
            ProgressTextBlock.Visibility = Visibility.Hidden;
            StatusTextBlock.Visibility = Visibility.Visible;
            _statusTimer.Stop();
            // The progress bar and its text are hidden, but the current-file line is left as it
            // is.
            StatusTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            StatusTextBlock.Text = message;
        }
    }
}
