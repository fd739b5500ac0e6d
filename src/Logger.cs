using System;
using System.Globalization;

internal class Logger
{
    public static readonly Logger ikd = new Logger();

    public static void iko(string text)
    {
        write("ERROR", text);
    }

    public static void ikm(string text)
    {
        write("WARN", text);
    }

    public static void ikh(string text)
    {
        write("INFO", text);
    }

    public static void ikn(Exception ex, string text)
    {
        write("ERROR", text + " " + ex.Message);
    }

    public void Fatal(string text)
    {
        write("FATAL", text);
    }

    private static void write(string level, string text)
    {
        Console.Error.WriteLine(string.Concat(DateTime.Now.ToString("s", CultureInfo.InvariantCulture), " ", level, " ", text));
    }
}
