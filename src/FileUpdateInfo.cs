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
        bpk = (string)element.Attribute("name");
        bpl = (string)element.Attribute("local") ?? bpk;
        bpm = (string)element.Attribute("lang");
        bpn = (string)element.Attribute("version");
        bpo = (long?)element.Attribute("size") ?? 0L;
        bpp = (string)element.Attribute("sha1");
        bpq = ((DateTime?)element.Attribute("date"))?.ToUniversalTime() ?? DateTime.MinValue;
        bps = (bool?)element.Attribute("delete") ?? false;
        bpt = (bool?)element.Attribute("install") ?? false;
        bpu = (bool?)element.Attribute("onlyPresent") ?? false;
        bpv = (string)element.Attribute("presentSha1");
        bpw = (long?)element.Attribute("presentSize") ?? -1L;
        bpx = (FileTargetKind)Enum.Parse(typeof(FileTargetKind), (string)element.Attribute("target") ?? "Any", true);
        bpj = (string)element.Attribute("id");
    }

    public string bpk { get; private set; }
    public string bpl { get; private set; }
    public string bpm { get; private set; }
    public string bpn { get; private set; }
    public long bpo { get; private set; }
    public string bpp { get; private set; }
    public DateTime bpq { get; private set; }
    public bool bps { get; private set; }
    public bool bpt { get; private set; }
    public bool bpu { get; private set; }
    public string bpv { get; private set; }
    public long bpw { get; private set; }
    public FileTargetKind bpx { get; private set; }
    public string bpj { get; private set; }
}
