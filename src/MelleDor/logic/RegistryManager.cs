/*
 * Writes game install paths into HKLM under the WOW6432Node view: the target subkey is created if
 * it is absent, and each value is written only when it differs, ignoring case, from the stored
 * one. Four path values derive from gameDirectory with fixed executable names, and a fixed
 * Upgraded flag is added. Access denial becomes a new UnauthorizedAccessException asking for
 * administrator rights; any other failure is rewrapped as a plain Exception.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace MelleDor.logic
{
    class RegistryManager
    {
        // Standard-Registry-Pfad für Ultima Online
        private const string RegistryPath = @"SOFTWARE\WOW6432Node\Origin Worlds Online\Ultima Online\1.0";

        // Methode zum Überprüfen oder Erstellen der Schlüssel
        public static void EnsureRegistryKeyExists(string gameDirectory)
        {
            try
            {
                // Versuche, den Registrierungsschlüssel zu öffnen oder ihn zu erstellen
                using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node", true)) // 'true' für Schreibzugriff
                {
                    // OpenSubKey returns null when the node is absent, and then nothing is
                    // written.
                    if (hklm == null)
                    {
                        // Wenn der WOW6432Node-Schlüssel nicht existiert, können wir ihn auch nicht erstellen
                        throw new InvalidOperationException("Registry base key not found.");
                    }

                    // CreateSubKey opens the key if it exists and otherwise creates every missing
                    // level, returning it writable.
                    using (RegistryKey registryKey = hklm.CreateSubKey(@"Origin Worlds Online\Ultima Online\1.0"))
                    {
                        if (registryKey != null)
                        {
                            // Erstelle die Pfade zu den wichtigen Dateien im Spielverzeichnis
                            string exePath = Path.Combine(gameDirectory, "client.exe");
                            string installDir = gameDirectory;
                            string patchExePath = Path.Combine(gameDirectory, "uopatch.exe");
                            string startExePath = Path.Combine(gameDirectory, "uo.exe");

                            // Prüfen, ob die Änderungen notwendig sind und aktualisieren, falls nötig
                            if (!string.Equals((string)registryKey.GetValue("ExePath"), exePath, StringComparison.OrdinalIgnoreCase))
                            {
                                // A missing value reads as null, which never equals the path, so
                                // it gets written; comparing first leaves unchanged values
                                // untouched.
                                registryKey.SetValue("ExePath", exePath, RegistryValueKind.String);
                            }

                            // The (string) casts throw if a stored value has a non-string kind,
                            // such as a DWORD, and that lands in the generic catch.
                            if (!string.Equals((string)registryKey.GetValue("InstCDPath"), installDir, StringComparison.OrdinalIgnoreCase))
                            {
                                registryKey.SetValue("InstCDPath", installDir, RegistryValueKind.String);
                            }

                            if (!string.Equals((string)registryKey.GetValue("PatchExePath"), patchExePath, StringComparison.OrdinalIgnoreCase))
                            {
                                registryKey.SetValue("PatchExePath", patchExePath, RegistryValueKind.String);
                            }

                            if (!string.Equals((string)registryKey.GetValue("StartExePath"), startExePath, StringComparison.OrdinalIgnoreCase))
                            {
                                registryKey.SetValue("StartExePath", startExePath, RegistryValueKind.String);
                            }

                            if (!string.Equals((string)registryKey.GetValue("Upgraded"), "Yes", StringComparison.OrdinalIgnoreCase))
                            {
                                registryKey.SetValue("Upgraded", "Yes", RegistryValueKind.String);
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException("Failed to create or open registry key.");
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Replaces the original exception, including its stack trace, with one carrying a
                // fixed message.
                throw new UnauthorizedAccessException("Administratorrechte sind erforderlich, um Registrierungseinträge zu ändern.");
            }
            catch (Exception ex)
            {
                // Keeps only the message and not the original as InnerException. The
                // UnauthorizedAccessException thrown above is not caught here, because an
                // exception thrown from a catch clause skips the other clauses of the same try.
                throw new Exception("Fehler beim Zugriff auf die Registrierung: " + ex.Message);
            }
        }
    }
}
