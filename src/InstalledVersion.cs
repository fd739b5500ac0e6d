using System;
using System.IO;
using System.Linq;

internal class InstalledVersion
{
    public InstalledVersion(FileInfo file)
    {
        mmu = VersionParser.Parse(File.ReadLines(file.FullName).FirstOrDefault());
        mmw = file.LastWriteTimeUtc;
    }

    public Version mmu { get; private set; }
    public DateTime mmw { get; private set; }
}
