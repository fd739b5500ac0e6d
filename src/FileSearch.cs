using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal static class FileSearch
{
    // The folder's files that match the pattern, leaving out the data streams of another file (see GuidFileReader).
    public static IEnumerable<string> ihe(string folder, string pattern)
    {
        if (!Directory.Exists(folder))
        {
            return new string[0];
        }
        string[] files = Directory.GetFiles(folder, pattern);
        return files.Where(file => !files.Any(other => file.Length > other.Length && file.StartsWith(other, StringComparison.Ordinal))).ToArray();
    }

    public static IEnumerable<string> ihd(string folder)
    {
        return ihe(folder, "*");
    }
}
