using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Points the data and local folders (XDG_CONFIG_HOME, XDG_DATA_HOME) and the program folder at empty temporary folders.
internal static class TestEnvironment
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "BackEndTests-" + Guid.NewGuid().ToString("N"));

    static TestEnvironment()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
    }

    public static string DataFolder
    {
        get { return AppPath.aog(Folders.lur); }
    }

    public static string LocalFolder
    {
        get { return AppPath.aog(AppPath.aop()); }
    }

    public static string ProgramFolder
    {
        get { return AppPath.aog(AppPaths.lwm); }
    }

    public static void Reset()
    {
        foreach (string folder in new[] { "config", "local", "program" })
        {
            string path = Path.Combine(Root, folder);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        AppPaths.lwm = AppPath.aoh(Directory.CreateDirectory(Path.Combine(Root, "program")).FullName);
    }
}
