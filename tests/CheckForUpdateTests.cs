/*
 * Integration tests that seed the data, program and server folders, run an update check and wait
 * for its effects on disk. serve writes the update list and the files it names, zip builds
 * packages, and checkInCulture runs one check under a chosen culture. Together they cover deletes,
 * fetching by target, language and required files chosen by version and date, conditional
 * replacement of present files, and zip installation with backup.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class CheckForUpdateTests
{
    private static string data(string name)
    {
        return Path.Combine(TestEnvironment.DataFolder, name);
    }

    private static string program(string name)
    {
        return Path.Combine(TestEnvironment.ProgramFolder, name);
    }

    /// <summary>
    /// Writes the update list inside an updates root, then name and content pairs into the server's
    /// files folder, from which the server fills in each entry's size, sha1 and date. namesAndTexts
    /// must have an even length.
    /// </summary>
    private static void serve(string updateList, params string[] namesAndTexts)
    {
        File.WriteAllText(Path.Combine(TestEnvironment.ServerFolder, "updates.xml"), "<updates>" + updateList + "</updates>");
        for (int i = 0; i < namesAndTexts.Length; i += 2)
        {
            File.WriteAllText(Path.Combine(TestEnvironment.ServerFolder, "files", namesAndTexts[i]), namesAndTexts[i + 1]);
        }
    }

    /// <summary>
    /// Entry names are stored exactly as given, so a name such as "../evil.txt" reaches the archive
    /// unchanged.
    /// </summary>
    private static void zip(string path, params string[] namesAndTexts)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry(namesAndTexts[i]).Open()))
                {
                    writer.Write(namesAndTexts[i + 1]);
                }
            }
        }
    }

    private static void checkInCulture(string culture, Func<bool> done)
    {
        // The default cultures apply to every thread that has not set its own, including threads
        // started later. They are reset to null in finally so later tests see the system default
        // again.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(culture);
        try
        {
            new UpdateChecker().CheckForUpdate();
            // The test waits until done holds rather than assuming the call itself finished the
            // file work.
            TestEnvironment.WaitFor(done);
        }
        finally
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
        }
    }

    [Fact]
    public void CheckForUpdateDeletesFetchesAndInstalls()
    {
        TestEnvironment.Reset();
        // old.txt exists in both folders and is listed with delete='true', so both copies are
        // expected to go.
        File.WriteAllText(data("old.txt"), "old");
        File.WriteAllText(program("old.txt"), "old");
        // kept.txt is listed for deletion with sha1 '00', which does not match its content, and
        // the test expects it to stay.
        File.WriteAllText(data("kept.txt"), "other content");
        // keep.txt is overwritten by the package, and its old content is expected in the backup
        // folder; other.txt is not in the package and must survive.
        File.WriteAllText(data("keep.txt"), "mine");
        File.WriteAllText(data("other.txt"), "mine");
        string package = "Pkg-9.0.0" + Strings.eju(150);
        // The list holds two deletes, a key file, three language files, the required data file,
        // one file per target kind, and an installable package at version 9.0.0.
        serve("<file name='old.txt' delete='true' /><file name='kept.txt' delete='true' sha1='00' />"
            + "<file name='user.key' /><file name='German.lng' version='1.1' /><file name='English.lng' version='1.1' />"
            + "<file name='French.lng' version='1.1' /><file name='Required.dat' /><file name='data.txt' target='Data' />"
            + "<file name='app.txt' target='Application' /><package name='" + package + "' version='9.0.0' install='true' />",
            "user.key", "<key kind='Full' owner='Ann' />", "German.lng", "1.1", "English.lng", "1.1", "French.lng", "1.1",
            "Required.dat", "required", "data.txt", "data", "app.txt", "app");
        // The package sits in the server's files folder beside the other listed files and holds a
        // new keep.txt and a new file, new.txt.
        zip(Path.Combine(TestEnvironment.ServerFolder, "files", package), "keep.txt", "zip", "new.txt", "new");

        checkInCulture("de-DE", () => File.Exists(data("new.txt")) && File.Exists(data("other.txt")));

        Assert.False(File.Exists(data("old.txt")));
        Assert.False(File.Exists(program("old.txt")));
        Assert.True(File.Exists(data("kept.txt")));
        Assert.Equal("<key kind='Full' owner='Ann' />", File.ReadAllText(program("user.key")));
        // The key file is fetched, yet asc stays false because the key's duy check does not pass.
        Assert.False(LicenseChecker.asc());
        // Under de-DE, German.lng matches the UI culture and English.lng is the default language,
        // so both are fetched; French.lng matches neither and is not.
        Assert.True(File.Exists(program("German.lng")));
        Assert.True(File.Exists(program("English.lng")));
        Assert.False(File.Exists(program("French.lng")));
        Assert.Equal("required", File.ReadAllText(program("Required.dat")));
        // Files with target Data land in the data folder, while target Application, like the
        // untargeted Required.dat and user.key, lands in the program folder.
        Assert.Equal("data", File.ReadAllText(data("data.txt")));
        Assert.Equal("app", File.ReadAllText(program("app.txt")));
        Assert.Equal("zip", File.ReadAllText(data("keep.txt")));
        Assert.Equal("mine", File.ReadAllText(Path.Combine(data(Strings.eju(195)), "keep.txt")));
    }

    [Fact]
    public void LanguageAndRequiredFilesAreFetchedOnlyWhenNewer()
    {
        TestEnvironment.Reset();
        // Locally German.lng is already at 1.1, English.lng is older at 1.0, and Required.dat is
        // present.
        File.WriteAllText(program("German.lng"), "1.1 installed");
        File.WriteAllText(program("English.lng"), "1.0 installed");
        File.WriteAllText(program("Required.dat"), "installed");
        serve("<file name='German.lng' version='1.1' /><file name='English.lng' version='1.1' /><file name='Required.dat' />"
            + "<file name='app.txt' />", "German.lng", "1.1", "English.lng", "1.1", "Required.dat", "required", "app.txt", "app");
        // The server's copies are dated a day back, older than the local files just written.
        // German.lng is not newer in version either, so neither file is expected to be fetched,
        // while English.lng, at 1.1 over 1.0, is replaced.
        File.SetLastWriteTimeUtc(Path.Combine(TestEnvironment.ServerFolder, "files", "German.lng"), DateTime.UtcNow.AddDays(-1));
        File.SetLastWriteTimeUtc(Path.Combine(TestEnvironment.ServerFolder, "files", "Required.dat"), DateTime.UtcNow.AddDays(-1));

        // app.txt only marks the end of the wait; the assertions expect the other entries to be
        // settled by the time it appears.
        checkInCulture("de-DE", () => File.Exists(program("app.txt")));

        Assert.Equal("1.1 installed", File.ReadAllText(program("German.lng")));
        Assert.Equal("1.1", File.ReadAllText(program("English.lng")));
        Assert.Equal("installed", File.ReadAllText(program("Required.dat")));
    }

    [Fact]
    public void PresentFilesAreReplacedOnlyOnTheirConditions()
    {
        TestEnvironment.Reset();
        foreach (string name in new[] { "sized.txt", "hashed.txt", "same.txt", "matched.txt" })
        {
            File.WriteAllText(program(name), name == "same.txt" ? "new" : "old");
        }
        // same.txt already has the server's content, and its old date shows whether it gets
        // rewritten; the test expects the date to stay, so identical content is skipped.
        File.SetLastWriteTimeUtc(program("same.txt"), new DateTime(2000, 1, 1));
        string oldSha1;
        using (SHA1 sha1 = SHA1.Create())
        {
            // Uppercase hex without dashes, the format the server writes for sha1. WriteAllText
            // writes UTF-8 without a byte order mark, so these bytes equal those of the "old"
            // files.
            oldSha1 = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes("old"))).Replace("-", "");
        }
        // Expected outcomes: absent.txt (onlyPresent) is not created, sized.txt (presentSize 99
        // against 3 bytes) and hashed.txt (presentSha1 '00') are kept, and matched.txt, whose
        // presentSha1 matches, is replaced.
        serve("<file name='absent.txt' onlyPresent='true' /><file name='sized.txt' presentSize='99' />"
            + "<file name='hashed.txt' presentSha1='00' /><file name='same.txt' /><file name='matched.txt' presentSha1='" + oldSha1 + "' />",
            "absent.txt", "new", "sized.txt", "new", "hashed.txt", "new", "same.txt", "new", "matched.txt", "new");

        new UpdateChecker().CheckForUpdate();

        TestEnvironment.WaitFor(() => File.ReadAllText(program("matched.txt")) == "new");
        Assert.False(File.Exists(program("absent.txt")));
        Assert.Equal("old", File.ReadAllText(program("sized.txt")));
        Assert.Equal("old", File.ReadAllText(program("hashed.txt")));
        Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTimeUtc(program("same.txt")));
    }

    [Fact]
    public void ZipPackageIsInstalledWithBackupAndRestoreAndOnlyInsideTheDataFolder()
    {
        TestEnvironment.Reset();
        File.WriteAllText(data("keep.txt"), "mine");
        Directory.CreateDirectory(data("sub"));
        File.WriteAllText(data(Path.Combine("sub", "inner.txt")), "mine");
        // The package lies in a version-named folder, 9.0.0, under the local folder's eju(174)
        // folder.
        string package = Path.Combine(TestEnvironment.LocalFolder, Strings.eju(174), "9.0.0", "Pkg" + Strings.eju(150));
        // The archive mixes a replacement, a nested new file and an entry whose path climbs out of
        // the target folder.
        zip(package, "keep.txt", "zip", "sub/new.txt", "zip", "../evil.txt", "zip");
        UpdateChecker checker = new UpdateChecker();

        // A path with its extension changed to .txt names no existing file and is refused with
        // false.
        Assert.False(checker.ExtractZipPackage(Path.ChangeExtension(package, ".txt")));
        Assert.True(checker.ExtractZipPackage(package));

        Assert.Equal("zip", File.ReadAllText(data("keep.txt")));
        Assert.Equal("mine", File.ReadAllText(Path.Combine(data(Strings.eju(195)), "keep.txt")));
        // sub/inner.txt is not in the package, so it survives untouched.
        Assert.Equal("mine", File.ReadAllText(data(Path.Combine("sub", "inner.txt"))));
        Assert.Equal("zip", File.ReadAllText(data(Path.Combine("sub", "new.txt"))));
        // The "../evil.txt" entry must not be written outside the data folder.
        Assert.False(File.Exists(data(Path.Combine("..", "evil.txt"))));
        // After a successful install, the folder that held the package is removed.
        Assert.False(Directory.Exists(Path.GetDirectoryName(package)));
    }
}
