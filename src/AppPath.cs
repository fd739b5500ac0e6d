using System;
using System.IO;

internal class AppPath
{
    private readonly string mPath;

    private AppPath(string path)
    {
        mPath = path;
    }

    public static AppPath aoh(string path)
    {
        return new AppPath(path);
    }

    public static string aog(AppPath path)
    {
        return path.mPath;
    }

    public static AppPath aop()
    {
        return new AppPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductInfo.mof));
    }

    public AppPath any(string name)
    {
        return new AppPath(Path.Combine(mPath, name));
    }

    public AppPath aob()
    {
        return new AppPath(Path.GetFileName(mPath));
    }

    public bool aoq(AppPath other)
    {
        char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
        return Path.GetFullPath(mPath).TrimEnd(separators) == Path.GetFullPath(other.mPath).TrimEnd(separators);
    }

    public override string ToString()
    {
        return mPath;
    }
}
