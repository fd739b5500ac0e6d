/*
 * Gives the per-user data folder under roaming application data, and the assembly's version as a
 * Version and as text.
 */
using System;
using System.IO;

internal static class Folders
{
    public static AppPath DataFolder
    {
        get
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductInfo.ProductName);
            // CreateDirectory does nothing when the folder exists, so every read of DataFolder
            // leaves the folder in place.
            Directory.CreateDirectory(folder);
            return AppPath.Create(folder);
        }
    }

    public static Version ProgramVersion
    {
        get { return typeof(Folders).Assembly.GetName().Version; }
    }

    public static string ProgramVersionText
    {
        get { return VersionParser.ToText(ProgramVersion); }
    }
}
