// Stand-in for the program's hidden string table, which is not part of this project.
// Strings.eju(n) decodes nothing and holds no plain text: it returns the App.config app setting
// whose key is n, else the token "s" + n. Field names, header names, file names and markers are
// then these tokens, and the update server stand-in names them through the same calls.
using System.Configuration;
using System.Globalization;

internal static class Strings
{
    public static string eju(int number)
    {
        string key = number.ToString(CultureInfo.InvariantCulture);
        return ConfigurationManager.AppSettings[key] ?? "s" + key;
    }
}
