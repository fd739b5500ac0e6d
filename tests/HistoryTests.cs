/*
 * Exercises UpdateChecker against the files the test environment serves. A history text is written
 * to the server folder and fetched, and the reported new version and release notes are checked.
 * Then the skip and already-downloaded rules are tested, and finally downloading an installer and
 * extracting a zip package.
 */
using System.IO;
using System.IO.Compression;
using System.Threading;
using Xunit;

public class HistoryTests
{
    private const string TextHistory = "s128 2.0.0 (December)\n - two\ns128 1.5.0 (November)\n - one five\ns128 1.2.0 (January)\n - current\n";

    /// <summary>
    /// Subscribes before calling FetchHistory so that a quick completion cannot be missed.
    /// Assert.Same compares references, so the tag must come back as the very same object, and a
    /// null tag as null. Fails if nothing completes within 20 seconds.
    /// </summary>
    private static UpdateChecker fetch(string history, object tag)
    {
        File.WriteAllText(Path.Combine(TestEnvironment.ServerFolder, "history.txt"), history);
        UpdateChecker checker = new UpdateChecker();
        ManualResetEventSlim completed = new ManualResetEventSlim();
        checker.RequestCompleted += requestTag =>
        {
            Assert.Same(tag, requestTag);
            completed.Set();
        };
        checker.FetchHistory(tag, "de");
        Assert.True(completed.Wait(20000));
        return checker;
    }

    private static string updates
    {
        get { return Path.Combine(TestEnvironment.LocalFolder, Strings.eju(174)); }
    }

    [Fact]
    public void FetchHistoryFindsTheNewVersionAndItsNotes()
    {
        TestEnvironment.Reset();

        UpdateChecker checker = fetch(TextHistory, null);

        Assert.Equal("2.0.0", checker.NewVersion.ToString());
        Assert.Equal("2.0.0", checker.NewVersionText);
        // Only the 2.0.0 and 1.5.0 entries are expected, not the 1.2.0 one, and " - two" comes
        // back without its leading space.
        Assert.Equal(new[] { "s128 2.0.0 (December)", "- two", "s128 1.5.0 (November)", "- one five" }, checker.ReleaseNotes);
    }

    [Fact]
    public void HistoryRules()
    {
        TestEnvironment.Reset();
        string bracket = Strings.eju(179) + " notes " + Strings.eju(185) + "3.0.1] more";
        Assert.Equal("3.0.1", fetch(bracket, null).NewVersion.ToString());
        // Each fetch writes the history again and uses a new checker; the whole bracketed line is
        // expected as the single note.
        Assert.Equal(new[] { bracket }, fetch(bracket, null).ReleaseNotes);
        Assert.Null(fetch(Strings.eju(179) + Strings.eju(185) + "1.2.0]", null).NewVersion);

        AppPaths.lwo.SkippedVersion = "2.0.0";
        // With 2.0.0 skipped, a fetch tagged "manual" still reports it, while an untagged fetch
        // reports nothing once a 2.0.0 folder exists under updates.
        Assert.Equal("2.0.0", fetch(TextHistory, "manual").NewVersion.ToString());
        Directory.CreateDirectory(Path.Combine(updates, "2.0.0"));
        Assert.Null(fetch(TextHistory, null).NewVersion);
        AppPaths.lwo.SkippedVersion = null;
        // The updates folder made above is expected to be gone by now.
        Assert.False(Directory.Exists(updates));
        Assert.Null(fetch("s128 1.2.0 (January)\n - current\n", null).NewVersion);
    }

    [Fact]
    public void NewVersionIsDownloadedOnceAndAZipIsInstalled()
    {
        TestEnvironment.Reset();
        File.WriteAllText(Path.Combine(TestEnvironment.ServerFolder, "Setup-2.0.0" + Strings.eju(152)), "installer");
        using (ZipArchive zip = ZipFile.Open(Path.Combine(TestEnvironment.ServerFolder, "Pkg-2.0.0" + Strings.eju(150)), ZipArchiveMode.Create))
        {
            zip.CreateEntry("new.txt");
        }
        UpdateChecker checker = fetch(TextHistory, null);
        Assert.False(checker.TryFindDownloadedPackage());
        bool? saved = null;
        checker.SaveCompleted += result => saved = result;

        checker.DownloadNewVersion();

        // SaveCompleted may fire on another thread, so the test polls the captured result.
        TestEnvironment.WaitFor(() => saved == true);
        string installer = Path.Combine(updates, "2.0.0", "Setup-2.0.0" + Strings.eju(152));
        Assert.Equal(installer, checker.DownloadedFilePath);
        Assert.Equal("installer", File.ReadAllText(installer));
        checker = fetch(TextHistory, null);
        Assert.True(checker.TryFindDownloadedPackage());
        Assert.Equal(installer, checker.DownloadedFilePath);

        AppPaths.ProgramFolder = Folders.DataFolder;
        // The first handler stays subscribed. new.txt appearing in the data folder, which is now
        // also the program folder, shows the package was extracted.
        checker.SaveCompleted += result => checker.ExtractZipPackage(checker.DownloadedFilePath);
        checker.DownloadNewVersion();

        TestEnvironment.WaitFor(() => File.Exists(Path.Combine(TestEnvironment.DataFolder, "new.txt")));
    }
}
