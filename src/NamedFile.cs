/// <summary>
/// Immutable pair of a name value in Lang and an associated value in FileInfo, both set once by the
/// constructor.
/// </summary>
internal class NamedFile<TName, TInfo>
{
    public NamedFile(TName lang, TInfo fileInfo)
    {
        Lang = lang;
        FileInfo = fileInfo;
    }

    public TName Lang { get; private set; }
    public TInfo FileInfo { get; private set; }
}
