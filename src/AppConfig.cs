/*
 * Reads the JSON resource embedded in the assembly and deserializes it into the static Config
 * property, which stays null until LoadConfig has succeeded. A missing resource or a null result
 * is written to the console and rethrown, so callers must handle the exception or stop.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using MelleDor;

public static class AppConfig
{
    public static AppConfigModel Config { get; private set; }

    public static void LoadConfig()
    {
        try
        {
            // Lade die eingebettete Konfigurationsdatei
            Config = JsonConvert.DeserializeObject<AppConfigModel>(LoadEmbeddedConfig());

            if (Config == null)
            {
                throw new InvalidOperationException("Die Konfiguration konnte nicht geladen werden.");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Fehler beim Laden der Konfiguration: " + ex.Message);
            throw;
        }
    }

    // Methode zum Laden der eingebetteten Konfigurationsdatei
    private static string LoadEmbeddedConfig()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // This must match the manifest resource name, which for an embedded file is normally the
        // default namespace plus the file name; a mismatch makes the stream below null.
        var resourceName = "MelleDor.AppConfig.json"; // Achte darauf, dass der Name korrekt ist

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
