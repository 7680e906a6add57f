/*
 * Installs, patches and fetches tools for a game client by reading JSON file lists from a
 * configured server and writing the files under a game directory. InitPatchAndDownload settles the
 * directory, asking through a folder dialog when needed. It then runs a full download when the
 * client executable is missing, or a hash-based patch when it is present. DownloadTools handles a
 * separate list for a Tools folder beside the game folder. Each flow fetches its list through
 * GetStringAsync, skips or rejects entries whose combined path leaves the target folder, and
 * streams files through DownloadFileWithProgressAsync, which reports overall progress to the
 * NewsWindow; the download and patch flows also report their outcome through DownloadFinished.
 */
using MelleDor.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace MelleDor.logic
{
    /// <summary>
    /// One instance can run several flows; they share only the NewsWindow, the two ignore sets and
    /// the event.
    /// </summary>
    public class PatchLogic
    {
        /// <summary>
        /// Receives every status, progress, current-file and error update from all flows.
        /// </summary>
        private readonly NewsWindow _newsWindow;
        /// <summary>
        /// Raised with true after a completed download or patch, including when nothing needed
        /// patching, and with false when either of them fails; it is not raised for an empty list
        /// or by DownloadTools.
        /// </summary>
        public event Action<bool>? DownloadFinished;

        // IGNORE-LIST: Hashes are excluded for these files.
        private readonly HashSet<string> _ignoredFiles = new HashSet<string>
        {
            "settings.json",
            "launcher_log.txt",
            "login.cfg",
            ".htaccess"
        };

        /// <summary>
        /// Used only by StartDownload and matched against the FileName as listed; the set uses the
        /// default comparer, so matching is case-sensitive.
        /// </summary>
        private readonly HashSet<string> _ignoredFilesDownload = new HashSet<string>
        {
            ".htaccess"
        };


        public PatchLogic(NewsWindow newsWindow)
        {
            _newsWindow = newsWindow;
        }

        /// <summary>
        /// Writes the context, message, stack trace and the first inner exception's message to the
        /// console; deeper inner exceptions are not included.
        /// </summary>
        private void LogError(string context, Exception ex)
        {
            var errorMessage = $"{context}: {ex.Message}\n{ex.StackTrace}";
            if (ex.InnerException != null)
            {
                errorMessage += $"\nInner Exception: {ex.InnerException.Message}";
            }
            Console.WriteLine(errorMessage);
        }

        /// <summary>
        /// gameDirectory is passed by ref so that a folder chosen in the dialog reaches the caller
        /// as well as the saved settings. A missing or nonexistent directory opens the dialog;
        /// cancelling stops with a status message and leaves the value unchanged.
        /// </summary>
        public void InitPatchAndDownload(ref string gameDirectory)
        {
            if (string.IsNullOrEmpty(gameDirectory) || !Directory.Exists(gameDirectory))
            {
                using (var folderBrowserDialog = new FolderBrowserDialog())
                {
                    folderBrowserDialog.Description = "Wo möchtest du Ultima Online installieren? Wähle ein Verzeichnis aus.";
                    folderBrowserDialog.ShowNewFolderButton = true;

                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        // A fixed subfolder name is appended to the chosen folder; the subfolder
                        // is not created here but later, by the per-file directory creation in the
                        // download.
                        gameDirectory = Path.Combine(folderBrowserDialog.SelectedPath, "Garnera");
                        // Saved before any download starts, so the setting keeps the path even if
                        // the download later fails.
                        Properties.Settings.Default.GameDirectory = gameDirectory;
                        Properties.Settings.Default.Save();
                    }
                    else
                    {
                        _newsWindow.UpdateStatus("Kein Verzeichnis ausgewählt. Der Vorgang wird abgebrochen.");
                        return;
                    }
                }
            }

            // Only the client executable named in the config decides between patching and a full
            // download; no other files are checked here.
            if (GameFilesExist(gameDirectory))
            {
                _newsWindow.UpdateStatus("Das Spiel ist bereits installiert. Patchvorgang wird gestartet.");
                // StartPatch and StartDownload are async void, so this returns at their first
                // await and the caller learns the outcome only through DownloadFinished.
                StartPatch(gameDirectory);
            }
            else
            {
                _newsWindow.UpdateStatus("Das Spiel wird heruntergeladen und installiert.");
                StartDownload(gameDirectory);
            }
        }

        /// <summary>
        /// Both paths are made absolute before comparing, and case is ignored. The trailing
        /// separator stops a sibling such as C:\Game2 from matching the base C:\Game. An empty base
        /// falls back to the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string filePath)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reloads the config on each call and checks only whether the configured client file
        /// exists directly in gameDirectory.
        /// </summary>
        private bool GameFilesExist(string gameDirectory)
        {
            AppConfigModel appConfig = AppConfigWrapper.LoadConfigAsObject();
            var clientExePath = Path.Combine(gameDirectory, appConfig.Other.ClientName);
            return File.Exists(clientExePath);
        }

        /// <summary>
        /// Downloads every listed entry without hash checks, overwriting existing files. Failures
        /// are counted per file so the remaining files still download; any failure becomes one
        /// IOException at the end, which is reported through ShowError and DownloadFinished(false).
        /// </summary>
        private async void StartDownload(string gameDirectory)
        {
            _newsWindow.UpdateStatus("Download-Vorgang wird ausgeführt...");
            _newsWindow.ShowProgressBar();

            try
            {
                AppConfigModel appConfig = AppConfigWrapper.LoadConfigAsObject();
                
                var fileSizesJson = await GetStringAsync(appConfig.BaseUrl + appConfig.Endpoints.Filesizes);
                
                // A JSON body of null deserializes to null, and the Count below then throws into
                // the outer catch.
                List<DownloadFile> downloadFiles = JsonConvert.DeserializeObject<List<DownloadFile>>(fileSizesJson);

                int totalFiles = downloadFiles.Count;

                // On an empty list, neither success nor failure is signalled; the finally block
                // hides the progress bar again after this return.
                if (totalFiles == 0)
                {
                    _newsWindow.UpdateStatus("Keine Dateien zum Herunterladen gefunden.");
                    _newsWindow.HideProgressBar();
                    return;
                }

                int failedFiles = 0;
                for (int i = 0; i < totalFiles; i++)
                {
                    DownloadFile file = downloadFiles[i];

                    // IGNORED FILES: Wichtige Dateien nicht herunterladen.
                    if (_ignoredFilesDownload.Contains(file.FileName))
                    {
                        continue; // Überspringe diese Datei
                    }
                    
                    try
                    {
                        // Path may be empty for the root folder. If it is absolute, Path.Combine
                        // discards gameDirectory and the check below rejects the entry. A null
                        // Path throws and is counted as a failed file.
                        string filePath = Path.Combine(gameDirectory, file.Path, file.FileName);
                        if (!IsInsideDirectory(gameDirectory, filePath))
                        {
                            throw new InvalidDataException($"Ungültiger Dateipfad in der Dateiliste: {filePath}");
                        }
                        string directoryPath = Path.GetDirectoryName(filePath);

                        if (!string.IsNullOrEmpty(directoryPath))
                        {
                            // CreateDirectory builds every missing level, so a nested path such as
                            // data/maps needs no existing folders.
                            Directory.CreateDirectory(directoryPath);
                        }

                        _newsWindow.UpdateCurrentFile(file.FileName);

                        // Passing i as the index means ignored entries still occupy a slot, so
                        // overall progress stays proportional to the full list length.
                        await DownloadFileWithProgressAsync(file.DownloadUrl, filePath, i, totalFiles);
                    }
                    catch (Exception ex)
                    {
                        LogError($"Fehler beim Herunterladen von {downloadFiles[i].FileName}", ex);
                        failedFiles++;
                    }
                }

                if (failedFiles > 0)
                {
                    // Thrown inside the outer try, so it ends in the catch below and does not
                    // escape the async void method.
                    throw new IOException($"{failedFiles} Datei(en) konnten nicht heruntergeladen werden.");
                }

                _newsWindow.UpdateStatus("Download-Vorgang abgeschlossen.");
                DownloadFinished?.Invoke(true);
            }
            catch (Exception ex)
            {
                // Only one level of inner exception is shown to the user.
                string innerMessage = ex.InnerException != null ? ex.InnerException.Message : "Keine weiteren Details.";
                _newsWindow.ShowError($"Fehler beim Download-Vorgang: {ex.Message} {innerMessage}");
                LogError("StartDownload", ex);
                DownloadFinished?.Invoke(false);
            }
            finally
            {
                _newsWindow.HideProgressBar();
            }
        }

        /// <summary>
        /// Reads the list with each entry's FileHash, from the same Filesizes endpoint as a full
        /// download. A first scan stops at the first missing or mismatched file; if it finds none,
        /// the method signals success without downloading. Otherwise every non-ignored entry is
        /// rechecked and downloaded only when missing or different. Unlike StartDownload, a failed
        /// file download ends the whole patch through the outer catch.
        /// </summary>
        private async void StartPatch(string gameDirectory)
        {
            _newsWindow.UpdateStatus("Patch-Vorgang wird ausgeführt...");
            _newsWindow.ShowProgressBar();

            try
            {
                AppConfigModel appConfig = AppConfigWrapper.LoadConfigAsObject();
                var patchListJson = await GetStringAsync(appConfig.BaseUrl + appConfig.Endpoints.Filesizes);

                var patchFilesList = JsonConvert.DeserializeObject<List<PatchFile>>(patchListJson);

                int totalFiles = patchFilesList.Count;

                if (totalFiles == 0)
                {
                    _newsWindow.UpdateStatus("Keine Dateien zum Patchen gefunden.");
                    _newsWindow.HideProgressBar();
                    return;
                }

                // Check if any files need updating before starting the process
                bool anyFileNeedsUpdate = false;
                // Entries outside the game folder or on the ignore list never trigger a patch; the
                // ignore check here uses the resolved file name.
                foreach (var patchFile in patchFilesList)
                {
                    string filePath = Path.Combine(gameDirectory, patchFile.Path, patchFile.FileName);
                    if (!IsInsideDirectory(gameDirectory, filePath)) continue;
                    string fileName = Path.GetFileName(filePath);

                    if (_ignoredFiles.Contains(fileName)) continue; // Skip ignored files

                    if (File.Exists(filePath))
                    {
                        // The comparison is ordinal. GetFileHash yields lowercase hex, or an empty
                        // string when the file cannot be read, which counts as changed against a
                        // non-empty listed hash.
                        if (GetFileHash(filePath) != patchFile.FileHash)
                        {
                            anyFileNeedsUpdate = true;
                            break;
                        }
                    }
                    else
                    {
                        anyFileNeedsUpdate = true;
                        break;
                    }
                }

                if (!anyFileNeedsUpdate)
                {
                    _newsWindow.UpdateStatus("Alle Dateien sind bereits aktuell. Kein Patch erforderlich.");
                    // Success is signalled before the bar is hidden; the finally block hides it
                    // again.
                    DownloadFinished?.Invoke(true);
                    _newsWindow.HideProgressBar();
                    return;
                }

                // Loop through all files and download/update as needed
                for (int i = 0; i < patchFilesList.Count; i++)
                {
                    PatchFile file = patchFilesList[i];
                    string filePath = Path.Combine(gameDirectory, file.Path, file.FileName);
                    // Unlike StartDownload, an unsafe entry is logged and skipped without failing
                    // the patch.
                    if (!IsInsideDirectory(gameDirectory, filePath))
                    {
                        LogError($"Fehler beim Herunterladen von {file.FileName}", new InvalidDataException($"Ungültiger Dateipfad in der Dateiliste: {filePath}"));
                        continue;
                    }
                    string directoryPath = Path.GetDirectoryName(filePath);

                    if (!string.IsNullOrEmpty(directoryPath))
                    {
                        // The folder is created before the ignore check, so ignored entries still
                        // get their directory.
                        Directory.CreateDirectory(directoryPath);
                    }

                    // Shown even for entries that are then skipped as ignored.
                    _newsWindow.UpdateCurrentFile(file.FileName);

                    // IGNORED FILES: Wichtige Dateien nicht herunterladen.
                    if (_ignoredFiles.Contains(Path.GetFileName(filePath)))
                    {
                        continue; // Überspringe diese Datei
                    }

                    // Looping for each file to download it and update the progress
                    if (!File.Exists(filePath) || GetFileHash(filePath) != file.FileHash)
                    {
                       // No per-file try here: a failure propagates to the outer catch and stops
                       // the remaining files, and files replaced earlier stay replaced.
                       await DownloadFileWithProgressAsync(file.DownloadUrl, filePath, i, totalFiles);
                    }
                    else
                    {
                        // Update progress for skipped file
                        double progress = ((i + 1) / (double)totalFiles) * 100.0;
                        // An unchanged file moves progress to the end of its slot; for example,
                        // index 4 of 10 gives (4 + 1) / 10 × 100 = 50%. Ignored entries do not
                        // move the bar.
                        _newsWindow.UpdateProgressBar(progress);
                    }
                }

                _newsWindow.UpdateStatus("Patch-Vorgang abgeschlossen.");
                DownloadFinished?.Invoke(true);
            }
            catch (Exception ex)
            {
                string innerMessage = ex.InnerException != null ? ex.InnerException.Message : "Keine weiteren Details.";
                _newsWindow.ShowError($"Fehler beim Patch-Vorgang: {ex.Message} {innerMessage}");
                LogError("StartPatch", ex);
                DownloadFinished?.Invoke(false);
            }
            finally
            {
                _newsWindow.HideProgressBar();
            }
        }

        /// <summary>
        /// Uses the Toolsizes list with the same pre-scan, hash check and path guard as patching.
        /// Once any file needs work, every non-ignored entry is downloaded, whether changed or not.
        /// Failures are counted per file and reported together as one error, and DownloadFinished
        /// is never raised.
        /// </summary>
        public async void DownloadTools(string gameDirectory)
        {
            _newsWindow.UpdateStatus("Lade zusätzliche Tools herunter...");
            _newsWindow.ShowProgressBar();
            try
            {
                AppConfigModel appConfig = AppConfigWrapper.LoadConfigAsObject();

                var fileSizesJson = await GetStringAsync(appConfig.BaseUrl + appConfig.Endpoints.Toolsizes);
                List<PatchFile> toolFiles = JsonConvert.DeserializeObject<List<PatchFile>>(fileSizesJson);

                if (toolFiles.Count == 0)
                {
                    _newsWindow.UpdateStatus("Keine zusätzlichen Tools zum Herunterladen gefunden.");
                    _newsWindow.HideProgressBar();
                    return;
                }

                // Direktverzeichnis: über das übergeordnete Verzeichnis des Hauptspieleordners Tools herunterladen
                string parentDirectory = Directory.GetParent(gameDirectory).FullName;
                // For a gameDirectory of C:\Games\Client this gives C:\Games\Tools. GetParent
                // returns null for a root such as C:\, and .FullName then throws into the catch.
                string toolsDirectory = Path.Combine(parentDirectory, "Tools");

                // Verzeichnis erstellen, falls es nicht existiert
                Directory.CreateDirectory(toolsDirectory);

                // Überprüfen, ob irgendwelche Dateien herunterzuladen oder zu aktualisieren sind
                bool anyFileNeedsDownload = false;
                foreach (var toolFile in toolFiles)
                {
                    // A null Path is treated as the Tools root here, whereas in the game flows
                    // Path.Combine would throw on null.
                    string toolPath = Path.Combine(toolsDirectory, toolFile.Path ?? string.Empty);
                    string toolFilePath = Path.Combine(toolPath, toolFile.FileName);
                    if (!IsInsideDirectory(toolsDirectory, toolFilePath)) continue;

                    // The pre-scan also creates subfolders, up to the first entry that needs a
                    // download.
                    Directory.CreateDirectory(toolPath); // Sicherstellen, dass der Unterordner existiert

                    if (File.Exists(toolFilePath))
                    {
                        if (GetFileHash(toolFilePath) != toolFile.FileHash)
                        {
                            anyFileNeedsDownload = true;
                            break;
                        }
                    }
                    else
                    {
                        anyFileNeedsDownload = true;
                        break;
                    }
                }

                if (!anyFileNeedsDownload)
                {
                    _newsWindow.UpdateStatus("Alle Tools sind bereits aktuell. Kein Update erforderlich.");
                    _newsWindow.HideProgressBar();
                    return;
                }

                int totalFiles = toolFiles.Count;
                int failedFiles = 0;

                for (int i = 0; i < totalFiles; i++)
                {
                    // The pre-scan does not check the ignore list, so an ignored entry that
                    // differs can trigger this loop and is still skipped here.
                    var file = toolFiles[i];
                    try
                    {
                        // IGNORED FILES: Wichtige Dateien nicht herunterladen.
                        if (_ignoredFiles.Contains(file.FileName))
                        {
                            continue; // Überspringe diese Datei
                        }

                        string toolPath = Path.Combine(toolsDirectory, file.Path ?? string.Empty);

                        // Construct the full file path
                        string toolFilePath = Path.Combine(toolPath, file.FileName);
                        if (!IsInsideDirectory(toolsDirectory, toolFilePath))
                        {
                            throw new InvalidDataException($"Ungültiger Dateipfad in der Dateiliste: {toolFilePath}");
                        }

                        // Ensure the directory exists
                        Directory.CreateDirectory(toolPath);

                        _newsWindow.UpdateCurrentFile(file.FileName);

                        // Download the file and update the progress bar individually
                        await DownloadFileWithProgressAsync(file.DownloadUrl, toolFilePath, i, totalFiles);
                    }
                    catch (Exception ex)
                    {
                        LogError($"Fehler beim Herunterladen von {file.FileName}", ex);
                        failedFiles++;
                    }
                }

                if (failedFiles > 0)
                {
                    throw new IOException($"{failedFiles} Datei(en) konnten nicht heruntergeladen werden.");
                }

                _newsWindow.UpdateStatus("Zusätzliche Tools erfolgreich heruntergeladen.");
            }
            catch (Exception ex)
            {
                // Only the outer message is shown, without the inner-exception detail that the
                // other flows add.
                _newsWindow.ShowError($"Fehler beim Herunterladen der Tools: {ex.Message}");
                LogError("DownloadTools", ex);
            }
            finally
            {
                _newsWindow.HideProgressBar();
            }
        }


        /// <summary>
        /// Creates a fresh HttpClient for each call and throws on any non-success status. Errors
        /// are logged and rethrown with their original stack, so the callers' catch blocks handle
        /// them.
        /// </summary>
        private async Task<string> GetStringAsync(string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var response = await httpClient.GetAsync(url);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                LogError($"GetStringAsync failed for URL {url}", ex);
                throw;
            }
        }

        /// <summary>
        /// Streams the body to filePath in 8 KB chunks, truncating any existing file. Overall
        /// percent is (fileIndex + fraction of this file) / totalFiles × 100; for example, file
        /// index 2 of 4 at half done gives (2 + 0.5) / 4 × 100 = 62.5%.
        /// </summary>
        private async Task DownloadFileWithProgressAsync(string url, string filePath, int fileIndex, int totalFiles)
        {
            try
            {
                using (var httpClient = new HttpClient())
                using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();

                    // -1 marks an unknown length; the > 0 check below then leaves the bar
                    // untouched for this file, as it also does for a zero-length body.
                    var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    var totalBytesRead = 0L;

                    var buffer = new byte[8192];
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, buffer.Length, true))
                    {
                        int bytesRead;
                        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, bytesRead);
                            totalBytesRead += bytesRead;

                            if (totalBytes > 0)
                            {
                                double fileProgress = (double)totalBytesRead / totalBytes;
                                double progress = ((fileIndex + fileProgress) / totalFiles) * 100.0;

                                _newsWindow.UpdateProgressBar(progress);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"DownloadFileWithProgressAsync failed for URL {url}", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the MD5 digest as 32 lowercase hex characters without dashes, so AB-CD-… becomes
        /// abcd…. Any read error yields an empty string, which the callers treat as a mismatch
        /// against a non-empty listed hash.
        /// </summary>
        private string GetFileHash(string filePath)
        {
            try
            {
                using (var md5 = MD5.Create())
                using (var stream = File.OpenRead(filePath))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
