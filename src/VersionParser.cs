/*
 * Takes the first dotted version with two to four numeric parts from text, so "1.1 installed"
 * gives 1.1 and "9" gives null.
 */
using System;
using System.Text.RegularExpressions;

internal static class VersionParser
{
    public static Version Parse(string text)
    {
        Match match = Regex.Match(StringHelpers.EmptyIfNull(text), @"\d+(\.\d+){1,3}");
        // A part larger than Int32.MaxValue makes the Version constructor throw rather than return
        // null.
        return match.Success ? new Version(match.Value) : null;
    }

    public static string ToText(Version version)
    {
        return version?.ToString();
    }
}
