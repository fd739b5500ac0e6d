/*
 * Opens a file stream after creating any missing parent folders, so writing into a new folder does
 * not fail.
 */
using System.IO;

internal static class SafeFile
{
    public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        return new FileStream(path, mode, access, share);
    }
}
