/*
 * Locates the program's resource files, looking first in the per-user data folder and falling back
 * to the program folder. It reads installed language files through that same lookup. From those it
 * decides whether the default language is in use: that holds when no culture in the UI culture's
 * parent chain has a .lng file under its English name or its culture name.
 */
using System.Globalization;
using System.IO;

internal static class AppConstants
{
    public const string DefaultLanguage = "English";
    public const string RequiredDataFileName = "Required.dat";
    public const string GuidListsFolder = "Lists";

    public static FileInfo RequiredDataFile
    {
        get { return findFile(RequiredDataFileName); }
    }

    public static InstalledVersion GetInstalledLanguage(string name)
    {
        FileInfo file = findFile(name + ".lng");
        return file.Exists ? new InstalledVersion(file) : null;
    }

    public static bool IsDefaultLanguageInUse()
    {
        // The loop walks up the parent chain and stops at the invariant culture, whose name is
        // empty. For de-DE it checks "German (Germany)" and "de-DE", then "German" and "de"; the
        // first hit returns false.
        for (CultureInfo culture = CultureInfo.CurrentUICulture; StringHelpers.IsNotNullOrEmpty(culture.Name); culture = culture.Parent)
        {
            if (GetInstalledLanguage(culture.EnglishName) != null || GetInstalledLanguage(culture.Name) != null)
            {
                return false;
            }
        }
        return true;
    }

    private static FileInfo findFile(string fileName)
    {
        FileInfo file = new FileInfo(AppPath.ToText(Folders.DataFolder.Combine(fileName)));
        // If neither copy exists, the result still points into the program folder with Exists
        // false, so callers must check Exists.
        return file.Exists ? file : new FileInfo(AppPath.ToText(AppPaths.ProgramFolder.Combine(fileName)));
    }
}
