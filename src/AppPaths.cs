using System.IO;

internal static class AppPaths
{
    public static AppPath lwm = AppPath.aoh(Path.GetDirectoryName(typeof(AppPaths).Assembly.Location));
    public static readonly UserSettings lwo = new UserSettings();

    public static bool caz()
    {
        return lwm.aoq(Folders.lur);
    }

    public static string cbb()
    {
        return AppPath.aog(Folders.lur.any(Strings.eju(154)));
    }
}
