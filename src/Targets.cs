/// <summary>
/// Bit flags for Set's targetFlags; each is a distinct power of two, so they combine with |, e.g.
/// Session | Cache = 9.
/// </summary>
public struct Targets
{
    public static readonly byte None = 0;
    public static readonly byte Session = 1;
    public static readonly byte Cookie = 2;
    public static readonly byte Query = 4;
    public static readonly byte Cache = 8;
    public static readonly byte SharedCache = 16;
    public static readonly byte Anchor = 32;
}
