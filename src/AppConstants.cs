using System.Globalization;
using System.IO;

internal static class AppConstants
{
    public const string drm = "English";
    public const string dri = "Required.dat";
    public const string drh = "Lists";

    public static FileInfo mmy
    {
        get { return findFile(dri); }
    }

    public static InstalledVersion dsg(string name)
    {
        FileInfo file = findFile(name + ".lng");
        return file.Exists ? new InstalledVersion(file) : null;
    }

    public static bool dsa()
    {
        for (CultureInfo culture = CultureInfo.CurrentUICulture; StringHelpers.IsNotNullOrEmpty(culture.Name); culture = culture.Parent)
        {
            if (dsg(culture.EnglishName) != null || dsg(culture.Name) != null)
            {
                return false;
            }
        }
        return true;
    }

    private static FileInfo findFile(string fileName)
    {
        FileInfo file = new FileInfo(AppPath.ToText(Folders.DataFolder.Combine(fileName)));
        return file.Exists ? file : new FileInfo(AppPath.ToText(AppPaths.ProgramFolder.Combine(fileName)));
    }
}
