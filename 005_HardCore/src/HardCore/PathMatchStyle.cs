namespace HardCore
{
    /// <summary>
    /// How PathName.PathMatch compares a path with a root.
    /// </summary>
    public enum PathMatchStyle
    {
        RootStartsBelow,
        RootStartsAt,
        RootStartsAtWithMeta,
        AnySubstring
    }
}
