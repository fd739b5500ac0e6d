using System.Linq;
using System.Xml.Linq;

internal class UpdateInfo
{
    public FileUpdateInfo[] lvl { get; private set; }
    public FileUpdateInfo lvj { get; private set; }

    public static UpdateInfo bpf(XElement root)
    {
        return new UpdateInfo
        {
            lvl = root.Elements("file").Select(element => new FileUpdateInfo(element)).ToArray(),
            lvj = root.Elements("package").Select(element => new FileUpdateInfo(element)).FirstOrDefault()
        };
    }
}
