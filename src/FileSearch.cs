/*
 * Lists a folder's files by pattern, giving an empty sequence instead of throwing when the folder
 * is absent; GetAllFiles matches every file.
 */
using System.Collections.Generic;
using System.IO;

internal static class FileSearch
{
    public static IEnumerable<string> GetFiles(string folder, string pattern)
    {
        return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : new string[0];
    }

    public static IEnumerable<string> GetAllFiles(string folder)
    {
        return GetFiles(folder, "*");
    }
}
