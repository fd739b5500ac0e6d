/*
 * Deletes a file if it exists, resetting its attributes first so that a read-only file can also be
 * removed.
 */
using System.IO;

internal static class FileCleaner
{
    public static void Delete(string path)
    {
        if (File.Exists(path))
        {
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }
    }
}
