using System;
using System.Security.Cryptography;
using System.Text;

namespace MelleDor.Properties {

    // Das gemerkte Passwort steht in user.config nur mit DPAPI für das Windows-Konto geschützt;
    // im Speicher bleibt es Klartext, weil LauncherSettingsManager und OpenGame es für den Client verschlüsseln.
    internal sealed partial class Settings {

        public Settings() {
            this.SettingsLoaded += (sender, e) => this["Password"] = Unprotect(this.Password);
        }

        public override void Save() {
            string password = this.Password;
            this["Password"] = Protect(password);
            base.Save();
            this["Password"] = password;
        }

        private static string Protect(string value) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }

        private static string Unprotect(string value) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }
            try {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException) {
                // Von einer älteren Version noch im Klartext gespeichert: übernehmen, beim nächsten Save wird es geschützt
                return value;
            }
        }
    }
}
