/*
 * Checks a configured server endpoint for a newer launcher version and asks the user through
 * CustomMessageBox. It then streams the new executable into the temp folder while a ProgressWindow
 * shows progress, swaps it in for MelleDor.exe next to the running process, and offers a restart.
 * CheckForUpdatesAsync and ApplyUpdate each build the temp path separately, so both strings must
 * stay equal. True reaches the caller only when the swap succeeded and the user declined the
 * immediate restart; every failure ends in a message box and false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Text.Json.Serialization;
using MelleDor;

public class LauncherUpdater
{
    public static async Task<bool> CheckForUpdatesAsync(Window parentWindow)
    {
        AppConfigModel config = AppConfigWrapper.LoadConfigAsObject();

        try
        {
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var apiUrl = $"{config.BaseUrl}{config.Endpoints.LauncherUpdate}?current_version={currentVersion}";

            using (HttpClient client = new HttpClient())
            {
                var response = await client.GetStringAsync(apiUrl);
                // System.Text.Json fills UpdateInfo through its JsonPropertyName attributes; a
                // JSON null yields null here, and the next access throws into the catch below.
                var updateInfo = JsonSerializer.Deserialize<UpdateInfo>(response);
                
                if (Version.TryParse(updateInfo.Version, out var latestVersion) &&
                    Version.TryParse(currentVersion, out var localVersion))
                {
                    // Wenn die Version des API größer ist als die lokale Version, dann ist ein Update verfügbar
                    if (latestVersion > localVersion)
                    {
                        var message = $"Update verfügbar: {updateInfo.Version}\n\nChangelog:\n{updateInfo.Changelog}\n\nMöchten Sie das Update jetzt installieren?";
                        var customMessageBox = new CustomMessageBox(message);
                        // ShowDialog blocks until the dialog closes; IsAccepted is true only if
                        // its accept button ended it.
                        customMessageBox.ShowDialog();

                        if (customMessageBox.IsAccepted)
                        {
                            var tempUpdatePath = Path.Combine(Path.GetTempPath(), "MelleDor_Update.exe");
                            var progressWindow = new ProgressWindow();
                            progressWindow.Show();
                            bool downloaded;
                            try
                            {
                                downloaded = await DownloadFileAsync(updateInfo.Url, tempUpdatePath, progressWindow);
                            }
                            finally
                            {
                                // Closing in finally keeps the progress window from staying open
                                // when the download throws.
                                progressWindow.Close();
                            }
                            // Ohne vollständigen Download wird nichts ausgetauscht
                            if (downloaded)
                            {
                                return ApplyUpdate();
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Fehler beim Überprüfen auf Updates: " + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        return false;
    }

    public static bool ApplyUpdate()
    {
        // Runs on the UI dispatcher because it shows message boxes; Invoke blocks the caller until
        // the lambda returns and passes its bool back.
        return Application.Current.Dispatcher.Invoke(() =>
        {
            try
            {
                var currentExecutableDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                var executableFileName = "MelleDor.exe";
                var newVersionPath = Path.Combine(currentExecutableDirectory, executableFileName);
                var backupPath = newVersionPath + ".bak";
                var tempUpdatePath = Path.Combine(Path.GetTempPath(), "MelleDor_Update.exe");

                // Wenn die alte Datei existiert, sichere sie
                if (File.Exists(newVersionPath))
                {
                    // Overwrite true replaces a .bak left by an earlier update, so only the latest
                    // previous executable is kept.
                    File.Move(newVersionPath, backupPath, true);
                }

                // Neue Datei von %Temp% in den Ursprungsordner verschieben
                try
                {
                    File.Move(tempUpdatePath, newVersionPath, true);
                }
                catch
                {
                    // Sicherung zurückholen, sonst fehlt der Launcher
                    if (File.Exists(backupPath))
                    {
                        File.Move(backupPath, newVersionPath, true);
                    }
                    // Rethrowing after the restore sends the error to the outer catch, which
                    // reports it and returns false.
                    throw;
                }

                var result = MessageBox.Show("Das Update wurde erfolgreich installiert.\n\nMöchten Sie den Launcher jetzt neu starten?", 
                    "Update abgeschlossen", MessageBoxButton.YesNo, MessageBoxImage.Information);

                if (result == MessageBoxResult.Yes)
                {
                    // The runas verb asks Windows to start the new executable elevated.
                    // Environment.Exit then ends this process at once, so true is returned only
                    // when the user declines the restart.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = newVersionPath,
                        UseShellExecute = true,
                        Verb = "runas"
                    });
                    Environment.Exit(0);
                }
                else
                {
                    MessageBox.Show("Sie können den Launcher später manuell starten.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anwenden des Updates: " + ex.Message, "Update-Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        });
    }


    // Methode zum Download des Updates mit Fortschrittsanzeige
    private static async Task<bool> DownloadFileAsync(string url, string outputPath, ProgressWindow progressWindow)
    {
        using (HttpClient client = new HttpClient())
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body is read in
            // chunks below instead of being buffered whole; exceptions here propagate to
            // CheckForUpdatesAsync.
            var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);

            if (response.IsSuccessStatusCode)
            {
                // Without a Content-Length header the size is -1 and no progress is reported,
                // though the file is still written completely.
                var totalBytes = response.Content.Headers.ContentLength ?? -1;
                var bytesDownloaded = 0L;

                // FileMode.Create truncates a leftover file from an earlier attempt.
                using (var fileStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var buffer = new byte[8192];
                    int bytesRead;

                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                        bytesDownloaded += bytesRead;

                        if (totalBytes > 0)
                        {
                            // For example, 8192 of 16384 bytes gives 50.
                            double progress = (bytesDownloaded / (double)totalBytes) * 100;
                            progressWindow.UpdateProgress(progress);
                        }
                    }
                }
                return true;
            }
            else
            {
                MessageBox.Show($"Download fehlgeschlagen: {response.StatusCode}", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }
}

public class UpdateInfo
{
    /// <summary>
    /// These attributes map the server's snake_case JSON keys onto the properties for
    /// System.Text.Json.
    /// </summary>
    [JsonPropertyName("latest_version")]
    public string Version { get; set; }

    [JsonPropertyName("download_url")]
    public string Url { get; set; }

    [JsonPropertyName("changelog")]
    public string Changelog { get; set; }
}
