/*
 * Calls EnsureLauncherSettings with no launcher_settings.xml present and checks the written
 * profile, then calls it again with other values and checks that the existing file stays
 * unchanged; a file already in the user profile is saved first and restored afterwards.
 */
using System;
using System.IO;
using System.Xml.Linq;
using MelleDor.logic;
using Xunit;

namespace MelleDor.Tests
{
    public class LauncherSettingsManagerTests
    {
        [Fact]
        public void WritesProfileUnderApplicationDataAndKeepsAnExistingFile()
        {
            var home = Path.Combine(Path.GetTempPath(), "melledor-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            if (!OperatingSystem.IsWindows())
            {
                // Outside Windows, .NET takes ApplicationData from XDG_CONFIG_HOME, so the XML
                // lands in the temporary folder; on Windows it goes to the real profile.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            }
            // The profile's username and password attributes checked below come from these shared
            // Settings.Default values.
            MelleDor.Properties.Settings.Default.Username = "spieler";
            MelleDor.Properties.Settings.Default.Password = "passwort";
            var gameDirectory = Path.Combine(home, "Spiel");
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ClassicUOLauncher", "launcher_settings.xml");
            // Unter Windows liegt die Datei im echten Benutzerprofil: sichern und danach zurückschreiben
            var before = File.Exists(file) ? File.ReadAllText(file) : null;
            // Removing it makes the first call create the file rather than find one.
            if (before != null) File.Delete(file);

            try
            {
                new LauncherSettingsManager("127.0.0.1", 2596, "7.0.15.1").EnsureLauncherSettings(gameDirectory);

                var profile = XDocument.Load(file).Root.Element("profiles").Element("profile");
                // cuo_path is the game directory plus ClassicUO, while uopath is the game
                // directory itself.
                Assert.Equal(Path.Combine(gameDirectory, "ClassicUO"), (string)profile.Attribute("cuo_path"));
                Assert.Equal(gameDirectory, (string)profile.Attribute("uopath"));
                Assert.Equal("127.0.0.1", (string)profile.Attribute("server"));
                Assert.Equal("2596", (string)profile.Attribute("port"));
                Assert.Equal("7.0.15.1", (string)profile.Attribute("client_version"));
                Assert.Equal("spieler", (string)profile.Attribute("username"));
                // The password is stored in Crypter's format, so it is compared after Decrypt.
                Assert.Equal("passwort", Crypter.Decrypt((string)profile.Attribute("password")));

                var written = File.ReadAllText(file);
                // Other port, version and directory: an identical file afterwards shows an
                // existing file is not rewritten.
                new LauncherSettingsManager("127.0.0.1", 2595, "1.0").EnsureLauncherSettings(Path.Combine(home, "Anderes"));
                Assert.Equal(written, File.ReadAllText(file));
            }
            finally
            {
                // Puts back the earlier file, or deletes the one this test created.
                if (before != null) File.WriteAllText(file, before); else if (File.Exists(file)) File.Delete(file);
                Directory.Delete(home, true);
            }
        }
    }
}
