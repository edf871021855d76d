namespace DirectoryEntries
{
    /// <summary>
    /// Type of a directory entry, as the compound file format numbers it.
    /// </summary>
    internal enum ObjectType : byte
    {
        Empty = 0,
        Storage = 1,
        Stream = 2,
        Root = 5
    }
}
