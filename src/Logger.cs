/*
 * Writes timestamped, level-tagged lines to standard error through one shared write method. Fatal
 * is the only instance method and is reached through the shared ikd instance.
 */
using System;
using System.Globalization;

internal class Logger
{
    public static readonly Logger ikd = new Logger();

    public static void Error(string text)
    {
        write("ERROR", text);
    }

    public static void Warning(string text)
    {
        write("WARN", text);
    }

    public static void Info(string text)
    {
        write("INFO", text);
    }

    public static void Error(Exception ex, string text)
    {
        write("ERROR", text + " " + ex.Message);
    }

    public void Fatal(string text)
    {
        write("FATAL", text);
    }

    private static void write(string level, string text)
    {
        // The "s" format gives a sortable local timestamp, and the invariant culture keeps it the
        // same whatever the locale.
        Console.Error.WriteLine(string.Concat(DateTime.Now.ToString("s", CultureInfo.InvariantCulture), " ", level, " ", text));
    }
}
