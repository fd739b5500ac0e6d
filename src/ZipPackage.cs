/*
 * Opens a zip archive for reading and exposes its entries. The archive stays open until Dispose,
 * so entries must be read before it is disposed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Compression;

internal class ZipPackage : IDisposable
{
    private readonly ZipArchive mArchive;

    public ZipPackage(string path)
    {
        mArchive = ZipFile.OpenRead(path);
    }

    public ReadOnlyCollection<ZipArchiveEntry> Entries
    {
        get { return mArchive.Entries; }
    }

    public void Dispose()
    {
        mArchive.Dispose();
    }
}
