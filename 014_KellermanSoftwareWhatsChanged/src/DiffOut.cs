namespace KellermanSoftware.WhatsChanged
{
    /// <summary>
    /// One line of the raw output of a comparison (ComparisonResult.Original/Changed, InternalDifferences.SourceOut/DestOut).
    /// No file of this part reads or writes its members, and no part holds the comparison engine that fills it.
    /// </summary>
    public class DiffOut
    {
    }
}
