using System;
using System.Text.RegularExpressions;

internal static class VersionParser
{
    public static Version iks(string text)
    {
        Match match = Regex.Match(StringHelpers.ijo(text), @"\d+(\.\d+){1,3}");
        return match.Success ? new Version(match.Value) : null;
    }

    public static string ikr(Version version)
    {
        return version?.ToString();
    }
}
