/*
 * Enumerations shared by the parser and the info classes. In each one the first member has the
 * value 0, so an unset field defaults to OperatorType.None, IndexerType.None or
 * PropertyAccess.ReadOnly.
 */
namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// The operator an operator method overloads
    /// </summary>
    enum OperatorType
    {
        /// <summary>
        /// Members with close names, such as Add and Plus or Equal and Equality, are separate
        /// values, so a comparison with one never matches the other.
        /// </summary>
        None,
        Add,
        Plus,
        UnaryPlus,
        Subtract,
        UnaryNegation,
        Negate,
        Multiply,
        Divide,
        Division,
        IntegerDivision,
        Modulus,
        Exponent,
        Concatenate,
        Increment,
        Decrement,
        Equal,
        Equality,
        NotEqual,
        Inequality,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        LogicalAnd,
        LogicalOr,
        LogicalNot,
        LogicalTrue,
        LogicalFalse,
        Not,
        UnaryNot,
        FalseBool,
        Truth,
        BitwiseAnd,
        BitwiseOr,
        ExclusiveOr,
        LeftShift,
        RightShift,
        RightShiftAssign,
        Comma,
        Index,
        Assign,
        Cast,
        GetItem,
        SetItem,
        Is,
        Like,
        Len,
        Pos
    }

    /// <summary>
    /// The kind of index an indexer takes
    /// </summary>
    enum IndexerType
    {
        /// <summary>
        /// The property parser rejects an indexer whose parameter text yields None.
        /// </summary>
        None,
        Integer,
        String,
        Array,
        Arbitrary
    }

    /// <summary>
    /// Which accessors a property has
    /// </summary>
    enum PropertyAccess
    {
        ReadOnly,
        ReadWrite,
        WriteOnly
    }
}
