using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

public static class AppConfigWrapper
{
    private static AppConfigModel _cachedConfig;
    
    /// <summary>
    /// The first non-null result is cached for the life of the process, so later edits to the file
    /// are not seen. A null result is not cached, so the next call reads again.
    /// </summary>
    public static AppConfigModel LoadConfigAsObject()
    {
        if (_cachedConfig != null)
        {
            return _cachedConfig; // Rückgabe der zwischengespeicherten Konfiguration
        }

        _cachedConfig = JsonConvert.DeserializeObject<AppConfigModel>(LoadConfig());
        return _cachedConfig;
    }

    /// <summary>
    /// An AppConfig.json in the base directory replaces the embedded resource completely; keys are
    /// not merged.
    /// </summary>
    private static string LoadConfig()
    {
        // Prüfen ob die externe Konfigurationsdatei existiert
        var configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppConfig.json");
        if (File.Exists(configFilePath))
        {
            // Falls die Datei existiert, lade sie von der Festplatte
            return File.ReadAllText(configFilePath);
        }

        // Andernfalls die eingebettete Ressource laden
        return LoadEmbeddedConfig();
    }

    // Methode zum Laden der eingebetteten Konfigurationsdatei
    private static string LoadEmbeddedConfig()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var resourceName = "MelleDor.AppConfig.json"; // Beachte, dass der Name korrekt ist

        using (Stream stream = assembly.GetManifestResourceStream(resourceName))
        {
            if (stream == null)
            {
                throw new FileNotFoundException($"Die eingebettete Ressource '{resourceName}' wurde nicht gefunden.");
            }

            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
