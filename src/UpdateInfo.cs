/*
 * Parses the update list root: every "file" child becomes a FileUpdateInfo, and the first
 * "package" child becomes InstallPackage, which is null when there is none.
 */
using System.Linq;
using System.Xml.Linq;

internal class UpdateInfo
{
    public FileUpdateInfo[] Files { get; private set; }
    public FileUpdateInfo InstallPackage { get; private set; }

    public static UpdateInfo Parse(XElement root)
    {
        return new UpdateInfo
        {
            Files = root.Elements("file").Select(element => new FileUpdateInfo(element)).ToArray(),
            InstallPackage = root.Elements("package").Select(element => new FileUpdateInfo(element)).FirstOrDefault()
        };
    }
}
