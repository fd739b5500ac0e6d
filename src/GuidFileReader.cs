using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal static class GuidFileReader
{
    // A file's data streams: "" for the file itself, then, as streams are kept on Linux, the rest of the
    // name of each sibling file whose name extends the file's name.
    public static List<string> GetStreamNames(string path)
    {
        string fileName = Path.GetFileName(path);
        List<string> streams = new List<string> { "" };
        streams.AddRange(Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(path)))
            .Select(Path.GetFileName)
            .Where(name => name.Length > fileName.Length && name.StartsWith(fileName, StringComparison.Ordinal))
            .Select(name => name.Substring(fileName.Length)));
        return streams;
    }
}
