using System;

internal static class StringHelpers
{
    public static bool ijl(string text)
    {
        return string.IsNullOrEmpty(text);
    }

    public static bool ijm(string text)
    {
        return !string.IsNullOrEmpty(text);
    }

    public static bool ijn(string text)
    {
        return string.IsNullOrWhiteSpace(text);
    }

    public static string ijo(string text)
    {
        return text ?? "";
    }

    public static string ijp(string text)
    {
        return text?.Trim();
    }

    public static bool ijv(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
