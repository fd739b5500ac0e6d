/*
 * Checks that GUID lists fetched from the server survive a save and load, including when a list
 * file in the Lists folder sits beside the GUID file. fetch serves the given GUIDs and waits until
 * the first one is selected; load reads what was saved into a fresh checker and sorts it for
 * comparison.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class GuidListTests
{
    /// <summary>
    /// Random GUIDs generated once when the class loads, so no assertion rests on fixed values.
    /// </summary>
    private static readonly Guid First = Guid.NewGuid();
    private static readonly Guid Second = Guid.NewGuid();
    private static readonly Guid Third = Guid.NewGuid();

    private static UpdateChecker fetch(UpdateChecker checker, params Guid[] guids)
    {
        File.WriteAllLines(Path.Combine(TestEnvironment.ServerFolder, "guids.txt"), guids.Select(guid => guid.ToString()));
        checker.FetchGuidList("de");
        // Only the first GUID is awaited; the rest are expected from the same response.
        TestEnvironment.WaitFor(() => checker.GetSelectedGuids().Contains(guids[0]));
        return checker;
    }

    private static Guid[] load(bool fast)
    {
        UpdateChecker checker = new UpdateChecker();
        checker.LoadGuidsFromFiles(fast);
        // Sorting lets the comparison ignore the order in which GUIDs were loaded.
        return checker.GetSelectedGuids().OrderBy(guid => guid).ToArray();
    }

    [Fact]
    public void FetchedGuidListIsSavedAndLoaded()
    {
        TestEnvironment.Reset();
        UpdateChecker checker = new UpdateChecker();
        checker.LoadGuidsFromFiles(false);

        fetch(checker, First, Second).SaveGuidList();

        Assert.True(File.Exists(AppPaths.GuidFilePath()));
        Assert.Equal(new[] { First, Second }.OrderBy(guid => guid), load(false));
    }

    [Fact]
    public void ChangedListIsSavedAsStreamsAndFastLoadingStopsAtTheFirstFile()
    {
        TestEnvironment.Reset();
        // list.dat in the data folder's Lists folder holds "list", and the GUID file holds First
        // as its 16 raw bytes.
        string listFile = Path.Combine(TestEnvironment.DataFolder, AppConstants.GuidListsFolder, "list.dat");
        Directory.CreateDirectory(Path.GetDirectoryName(listFile));
        File.WriteAllText(listFile, "list");
        File.WriteAllBytes(AppPaths.GuidFilePath(), First.ToByteArray());
        UpdateChecker checker = new UpdateChecker();
        checker.LoadGuidsFromFiles(false);

        fetch(checker, Second, Third).SaveGuidList();

        // Saving leaves list.dat's own content unchanged and adds a sibling stream named eju(156),
        // which GetStreamNames reports after the "" entry for the file itself.
        Assert.Equal("list", File.ReadAllText(listFile));
        Assert.Equal(new[] { "", Strings.eju(156) }, GuidFileReader.GetStreamNames(listFile));
        // With the GUID file reset to First alone, fast loading stops there and yields only First,
        // while full loading also reads the stream and returns all three.
        File.WriteAllBytes(AppPaths.GuidFilePath(), First.ToByteArray());
        Assert.Equal(new[] { First }, load(true));
        Assert.Equal(new[] { First, Second, Third }.OrderBy(guid => guid), load(false));
    }
}
