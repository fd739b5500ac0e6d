/*
 * Wraps common string checks: null-safe emptiness and whitespace tests, null-to-empty conversion,
 * a trim that passes null through, and an ordinal case-insensitive comparison in which two nulls
 * are equal.
 */
using System;

internal static class StringHelpers
{
    public static bool IsNullOrEmpty(string text)
    {
        return string.IsNullOrEmpty(text);
    }

    public static bool IsNotNullOrEmpty(string text)
    {
        return !string.IsNullOrEmpty(text);
    }

    public static bool IsNullOrWhiteSpace(string text)
    {
        return string.IsNullOrWhiteSpace(text);
    }

    public static string EmptyIfNull(string text)
    {
        return text ?? "";
    }

    public static string Trim(string text)
    {
        return text?.Trim();
    }

    public static bool EqualsIgnoreCase(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
