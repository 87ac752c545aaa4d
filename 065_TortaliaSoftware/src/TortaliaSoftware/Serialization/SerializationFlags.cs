namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// The type written in the header of each serialized value
    /// </summary>
    internal enum TypeTag : byte
    {
        Bool,
        Byte,
        Char,
        Decimal,
        Double,
        Float,
        Int,
        Long,
        SByte,
        Short,
        String,
        UInt,
        ULong,
        UShort,
        DateTime,
        TimeSpan,
        Guid,
        Enum,
        Uri,
        BitArray,
        ObjectArray,
        Custom
    }

    /// <summary>
    /// Written after the header: whether a value follows
    /// </summary>
    internal enum ValueFlag : byte
    {
        Null,
        Value
    }

    /// <summary>
    /// First byte of the header: whether the declared type is a Nullable
    /// </summary>
    internal enum NullableFlag : byte
    {
        NotNullable,
        Nullable
    }

    /// <summary>
    /// Written before a custom object: the object itself, or a pointer to one already written
    /// </summary>
    internal enum ValueReference : byte
    {
        Object,
        Pointer
    }

    /// <summary>
    /// The kind of collection a ValueContainer populates
    /// </summary>
    internal enum ContainerKind
    {
        Array,
        List,
        Dictionary
    }
}
