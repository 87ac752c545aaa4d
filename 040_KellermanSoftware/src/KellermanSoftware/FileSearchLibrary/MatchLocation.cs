/*
 * Records one match as its start offset, its length and the matched text.
 */
namespace KellermanSoftware.FileSearchLibrary
{
    public class MatchLocation
    {
        /// <summary>
        /// The constructor takes int values while the properties are long, so positions beyond the
        /// int range can only be set through the setters.
        /// </summary>
        public MatchLocation(int startPosition, int length, string matchText)
        {
            StartPosition = startPosition;
            Length = length;
            MatchText = matchText;
        }
        public long StartPosition { get; set; }
        public long Length { get; set; }
        public string MatchText { get; set; }
    }
}
