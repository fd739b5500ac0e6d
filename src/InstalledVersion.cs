/*
 * Holds the version read from a file's first line, together with the file's last write time in
 * UTC.
 */
using System;
using System.IO;
using System.Linq;

internal class InstalledVersion
{
    public InstalledVersion(FileInfo file)
    {
        // An empty file or a first line without a version both end as a null Version.
        Version = VersionParser.Parse(File.ReadLines(file.FullName).FirstOrDefault());
        LastWriteTimeUtc = file.LastWriteTimeUtc;
    }

    public Version Version { get; private set; }
    public DateTime LastWriteTimeUtc { get; private set; }
}
