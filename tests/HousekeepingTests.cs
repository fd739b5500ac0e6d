/*
 * Checks start-up housekeeping in UpdateChecker. It removes a temp folder, a backup folder with
 * its contents, and the files named in a list file from the data folder. It leaves unlisted files
 * alone, and also the temp folder when the program runs from the data folder.
 */
using System.IO;
using Xunit;

public class HousekeepingTests
{
    [Fact]
    public void StartUpRemovesTempAndBackupFoldersAndListedFiles()
    {
        TestEnvironment.Reset();
        string temp = Directory.CreateDirectory(Path.Combine(TestEnvironment.DataFolder, Strings.eju(194))).FullName;
        string backup = Directory.CreateDirectory(Path.Combine(TestEnvironment.DataFolder, Strings.eju(195), "sub")).FullName;
        File.WriteAllText(Path.Combine(backup, "old.txt"), "old");
        string listed = Path.Combine(TestEnvironment.DataFolder, "listed.txt");
        File.WriteAllText(listed, "x");
        // Read-only, and listed below with surrounding spaces, so removal must trim the entry and
        // get past the attribute.
        File.SetAttributes(listed, FileAttributes.ReadOnly);
        string kept = Path.Combine(TestEnvironment.DataFolder, "kept.txt");
        File.WriteAllText(kept, "x");
        string list = Path.Combine(TestEnvironment.DataFolder, Strings.eju(196));
        // missing.txt names no file, and the calls must not fail on it.
        File.WriteAllLines(list, new[] { " listed.txt ", "missing.txt" });

        Assert.True(UpdateChecker.CanWriteToDataFolder());
        UpdateChecker.CleanupTempFolder();
        UpdateChecker.DeleteBackupFolder();

        Assert.False(Directory.Exists(temp));
        Assert.False(Directory.Exists(Path.Combine(TestEnvironment.DataFolder, Strings.eju(195))));
        Assert.False(File.Exists(listed));
        Assert.False(File.Exists(list));
        Assert.True(File.Exists(kept));
    }

    [Fact]
    public void TempFolderStaysWhenTheProgramRunsFromTheDataFolder()
    {
        TestEnvironment.Reset();
        AppPaths.ProgramFolder = Folders.DataFolder;
        string temp = Directory.CreateDirectory(Path.Combine(TestEnvironment.DataFolder, Strings.eju(194))).FullName;

        UpdateChecker.CleanupTempFolder();

        Assert.True(Directory.Exists(temp));
    }
}
