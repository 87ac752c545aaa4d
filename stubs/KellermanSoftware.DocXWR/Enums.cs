// Stand-in for the enumerations of the KellermanSoftware.DocXWR document API that Word Reports (001) calls;
// only the values its callers use.
namespace KellermanSoftware.DocXWR
{
    /// <summary>Where a paragraph stands.</summary>
    public enum ContainerType
    {
        Body,
        Cell,
        Header,
        Footer
    }

    /// <summary>Horizontal alignment of a paragraph.</summary>
    public enum Alignment
    {
        left,
        center,
        right
    }

    /// <summary>How a table sizes its columns.</summary>
    public enum AutoFit
    {
        Contents
    }

    /// <summary>How text flows around a picture.</summary>
    public enum TextWrapping
    {
        InLineWithText,
        Square,
        Tight,
        Through,
        TopAndBottom,
        BehindText,
        InFrontOfText
    }

    /// <summary>Side of a table cell that a border is set on.</summary>
    public enum TableCellBorderType
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>Line style of a border.</summary>
    public enum BorderStyle
    {
        Tcbs_single
    }

    /// <summary>Line width of a border.</summary>
    public enum BorderSize
    {
        one
    }
}
