using System;
using System.IO;

internal static class Folders
{
    public static AppPath lur
    {
        get
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductInfo.mof);
            Directory.CreateDirectory(folder);
            return AppPath.aoh(folder);
        }
    }

    public static Version lus
    {
        get { return typeof(Folders).Assembly.GetName().Version; }
    }

    public static string lut
    {
        get { return VersionParser.ToText(lus); }
    }
}
