/*
 * Gives the tests fresh folders, one running UpdateServer and a helper for waiting on background
 * work.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Points the data and local folders (XDG_CONFIG_HOME, XDG_DATA_HOME) and the program folder at empty temporary
// folders, and serves an empty folder with the update server stand-in.
internal static class TestEnvironment
{
    /// <summary>
    /// A new GUID per run keeps separate runs from sharing folders.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "BackEndTests-" + Guid.NewGuid().ToString("N"));
    public static readonly string ServerFolder = Path.Combine(Root, "server");
    private static UpdateServer mServer;

    /// <summary>
    /// Static field initializers run before this body, so Root is already set here. The variables
    /// must be in place before any folder location is first read.
    /// </summary>
    static TestEnvironment()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "local"));
    }

    public static string DataFolder
    {
        get { return AppPath.ToText(Folders.DataFolder); }
    }

    public static string LocalFolder
    {
        get { return AppPath.ToText(AppPath.LocalFolder()); }
    }

    public static string ProgramFolder
    {
        get { return AppPath.ToText(AppPaths.ProgramFolder); }
    }

    /// <summary>
    /// Recreates only the program and server folders and points AppPaths.ProgramFolder at the new
    /// program folder. The server is started once and reused, since it keeps serving ServerFolder.
    /// </summary>
    public static void Reset()
    {
        foreach (string folder in new[] { "config", "local", "program", "server" })
        {
            string path = Path.Combine(Root, folder);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
        AppPaths.ProgramFolder = AppPath.Create(Directory.CreateDirectory(Path.Combine(Root, "program")).FullName);
        Directory.CreateDirectory(Path.Combine(ServerFolder, "files"));
        if (mServer == null)
        {
            mServer = new UpdateServer(ServerFolder);
            mServer.Start();
        }
    }

    // Waits for the work of ThreadRunner's threads.
    public static void WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms for up to 20 seconds, then checks once more so that a timeout fails
        // the test. A condition that turns true after 120 ms returns after about three sleeps.
        DateTime end = DateTime.Now.AddSeconds(20);
        while (!condition() && DateTime.Now < end)
        {
            Thread.Sleep(50);
        }
        Assert.True(condition());
    }
}
