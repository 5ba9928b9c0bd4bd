/*
 * Loads the add-on's texts from the YAML file shipped beside the plugin (Translations/English.yml,
 * key: text) and hands them out by key.
 */
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace ZIM;

internal static class LocalizationLoader
{
    internal static void SetupTranslations()
    {
        string folder = Path.Combine(Path.GetDirectoryName(typeof(LocalizationLoader).Assembly.Location)!, "Translations");
        ZIMText.texts = new Deserializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(folder, "English.yml")));
    }
}

internal static class ZIMText
{
    internal static Dictionary<string, string> texts = new();

    // A key without a text shows as itself, so a missing line is visible rather than blank.
    internal static string Get(string key) => texts.TryGetValue(key, out var text) ? text : key;
}
