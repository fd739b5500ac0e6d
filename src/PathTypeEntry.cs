/// <summary>
/// Immutable pair of a path value and a type value, both set once by the constructor.
/// </summary>
internal class PathTypeEntry<TPath, TType>
{
    public PathTypeEntry(TPath path, TType type)
    {
        Path = path;
        Type = type;
    }

    public TPath Path { get; private set; }
    public TType Type { get; private set; }
}
