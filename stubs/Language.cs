// Stand-in for the localisation plugin: strings of the current language come from
// Resources/Languages/<CODE>.txt beside the running program, one KEY=text a line. Keys a language
// lacks fall back to English, and keys English lacks give the key itself.
using System;
using System.Collections.Generic;
using System.IO;

public enum LanguageCode { EN, FR, IT, ES, DE, ID, PT_BR, RU, KO, JA, ZH, ZH_TW }

public static class Language
{
    internal static LanguageCode current = LanguageCode.EN;
    internal static readonly Dictionary<LanguageCode, Dictionary<string, string>> tables = new Dictionary<LanguageCode, Dictionary<string, string>>();

    public static string Get(string key)
    {
        if (Table(current).TryGetValue(key, out string text) || Table(LanguageCode.EN).TryGetValue(key, out text))
        {
            return text;
        }
        return key;
    }

    public static LanguageCode CurrentLanguage() => current;

    public static void SwitchLanguage(LanguageCode code)
    {
        current = code;
    }

    // Read once per language; a language without a file has no strings of its own.
    private static Dictionary<string, string> Table(LanguageCode code)
    {
        if (!tables.TryGetValue(code, out Dictionary<string, string> table))
        {
            table = new Dictionary<string, string>();
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "Languages", code + ".txt");
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        table[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }
            tables[code] = table;
        }
        return table;
    }
}
