/*
 * Holds the folder this assembly was loaded from, one shared settings object, and the GUID file's
 * path inside the data folder.
 */
using System.IO;

internal static class AppPaths
{
    public static AppPath ProgramFolder = AppPath.Create(Path.GetDirectoryName(typeof(AppPaths).Assembly.Location));
    public static readonly UserSettings lwo = new UserSettings();

    public static bool RunsFromDataFolder()
    {
        return ProgramFolder.IsSamePath(Folders.DataFolder);
    }

    public static string GuidFilePath()
    {
        return AppPath.ToText(Folders.DataFolder.Combine(Strings.eju(154)));
    }
}
