/*
 * Creates the XML settings file of the ClassicUO launcher in the roaming application data folder.
 * It holds one profile built from the saved username, the encrypted saved password, the game
 * directory, and the server, port and client version fixed at construction. EnsureLauncherSettings
 * writes the file only when it is absent, so an existing file is left as it is, while
 * WriteLauncherSettings always overwrites it.
 */
using System;
using System.IO;
using System.Security;
using MelleDor.logic;

public class LauncherSettingsManager
{
    private readonly string _serverIp;
    private readonly int _serverPort;
    private readonly string _clientVersion;

    public LauncherSettingsManager(string serverIp = "203.0.113.10", int serverPort = 2595, string clientVersion = "2.00.0A")
    {
        _serverIp = serverIp;
        _serverPort = serverPort;
        _clientVersion = clientVersion;
    }

    public void WriteLauncherSettings(string gameDirectory)
    {
        // Die notwendigen Informationen aus den gespeicherten Einstellungen holen
        var username = MelleDor.Properties.Settings.Default.Username;
        var encryptedPassword = Crypter.Encrypt(MelleDor.Properties.Settings.Default.Password); // Verschlüsselt
        var settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ClassicUOLauncher");
        var launcherSettingsFile = Path.Combine(settingsPath, "launcher_settings.xml");
        // The profile's cuo_path points to a ClassicUO subfolder of the game directory, so a game
        // directory C:\Games\UO gives C:\Games\UO\ClassicUO.
        var cuoPath = Path.Combine(gameDirectory, "ClassicUO");
        
        // Verzeichnis erstellen, falls nicht vorhanden
        if (!Directory.Exists(settingsPath))
        {
            // CreateDirectory also creates missing parent folders; without this step
            // File.WriteAllText would throw DirectoryNotFoundException on a first run.
            Directory.CreateDirectory(settingsPath);
        }

        // XML-Inhalt für den Launcher generieren
        var settingsContent = $@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes""?>
<settings close_on_launch=""False"" use_preview_package=""True"" auto_apply_updates=""True"" last_profile_name=""nebelreich"" driver_type=""0"">
    <profiles>
        <profile name=""nebelreich"" cuo_path=""{SecurityElement.Escape(cuoPath)}"" username=""{SecurityElement.Escape(username)}"" password=""{encryptedPassword}"" 
            server=""{_serverIp}"" port=""{_serverPort}"" charname="""" client_version=""{_clientVersion}"" uo_protocol=""0"" 
            uopath=""{SecurityElement.Escape(gameDirectory)}"" server_type=""0"" last_server_index=""255"" last_server_name="""" debug=""False"" profiler=""False"" 
            save_account=""True"" skip_login_screen=""False"" autologin=""True"" reconnect=""False"" reconnect_time=""1000"" 
            has_music=""False"" high_dpi=""True"" use_verdata=""False"" music_volume=""50"" encryption_type=""1"" 
            force_driver=""0"" packet_log=""False"" args="""">
            <plugins />
        </profile>
    </profiles>
</settings>";

        // Schreibe die XML in die Datei
        File.WriteAllText(launcherSettingsFile, settingsContent);
    }

    public bool LauncherSettingsExist()
    {
        var settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ClassicUOLauncher");
        // The path is rebuilt here the same way as in WriteLauncherSettings, and both must stay
        // identical, or EnsureLauncherSettings would rewrite the file on every call.
        var launcherSettingsFile = Path.Combine(settingsPath, "launcher_settings.xml");

        return File.Exists(launcherSettingsFile);
    }

    public void EnsureLauncherSettings(string gameDirectory)
    {
        if (!LauncherSettingsExist())
        {
            WriteLauncherSettings(gameDirectory);
        }
    }
}
