/*
 * Defines three value sets: column alignment, seven text-wrapping styles, and a location that is
 * All, Header, Footer or Body.
 */
namespace KellermanSoftware.WordReports
{
    public enum ColumnAlignment
    {
        /// <summary>
        /// Default numbering gives Left 0, Right 1, Center 2.
        /// </summary>
        Left,
        Right,
        Center
    }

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

    public enum Location
    {
        All,
        Header,
        Footer,
        Body
    }
}
