/*
 * Wraps a path string in an immutable value whose operations each return a new AppPath. ToText and
 * ToString hand the raw string back.
 */
using System;
using System.IO;

internal class AppPath
{
    private readonly string mPath;

    private AppPath(string path)
    {
        mPath = path;
    }

    public static AppPath Create(string path)
    {
        return new AppPath(path);
    }

    public static string ToText(AppPath path)
    {
        return path.mPath;
    }

    public static AppPath LocalFolder()
    {
        return new AppPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductInfo.ProductName));
    }

    public AppPath Combine(string name)
    {
        return new AppPath(Path.Combine(mPath, name));
    }

    public AppPath GetName()
    {
        return new AppPath(Path.GetFileName(mPath));
    }

    public bool IsSamePath(AppPath other)
    {
        char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
        // Both paths are resolved to full form and trailing separators are trimmed, so "C:\App\"
        // and "C:\App" match. The comparison is ordinal and therefore case-sensitive.
        return Path.GetFullPath(mPath).TrimEnd(separators) == Path.GetFullPath(other.mPath).TrimEnd(separators);
    }

    public override string ToString()
    {
        return mPath;
    }
}
