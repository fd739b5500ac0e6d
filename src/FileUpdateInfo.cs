/*
 * Describes one entry of the update list, read from an XML element's attributes, with a default
 * wherever an attribute is missing.
 */
using System;
using System.Xml.Linq;

internal class FileUpdateInfo
{
    public enum FileTargetKind
    {
        Any,
        Application,
        Data
    }

    public FileUpdateInfo(XElement element)
    {
        Name = (string)element.Attribute("name");
        // Without a "local" attribute the file keeps its server name locally.
        LocalName = (string)element.Attribute("local") ?? Name;
        Language = (string)element.Attribute("lang");
        Version = (string)element.Attribute("version");
        Size = (long?)element.Attribute("size") ?? 0L;
        Sha1 = (string)element.Attribute("sha1");
        // A date is converted to UTC; a missing date becomes DateTime.MinValue.
        Date = ((DateTime?)element.Attribute("date"))?.ToUniversalTime() ?? DateTime.MinValue;
        Delete = (bool?)element.Attribute("delete") ?? false;
        CanInstall = (bool?)element.Attribute("install") ?? false;
        OnlyIfPresent = (bool?)element.Attribute("onlyPresent") ?? false;
        PresentSha1 = (string)element.Attribute("presentSha1");
        // A missing presentSize becomes -1, which no real file length can equal, while a missing
        // size above becomes 0.
        PresentSize = (long?)element.Attribute("presentSize") ?? -1L;
        // The target name is matched case-insensitively and defaults to Any; an unknown name makes
        // Enum.Parse throw, failing the whole constructor.
        Target = (FileTargetKind)Enum.Parse(typeof(FileTargetKind), (string)element.Attribute("target") ?? "Any", true);
        Id = (string)element.Attribute("id");
    }

    public string Name { get; private set; }
    public string LocalName { get; private set; }
    public string Language { get; private set; }
    public string Version { get; private set; }
    public long Size { get; private set; }
    public string Sha1 { get; private set; }
    public DateTime Date { get; private set; }
    public bool Delete { get; private set; }
    public bool CanInstall { get; private set; }
    public bool OnlyIfPresent { get; private set; }
    public string PresentSha1 { get; private set; }
    public long PresentSize { get; private set; }
    public FileTargetKind Target { get; private set; }
    public string Id { get; private set; }
}
