/*
 * Models the source as a doubly linked list of words built in reading order, where each new word
 * receives its predecessor and links itself in as that word's successor. Words can later be
 * flagged as comment, ignored or summary. Next and Previous skip the first two kinds, so code
 * walking the list sees summary and code words only.
 */
namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// One word of the parsed source, linked to its neighbours.
    /// Next and Previous step over words that are comments or ignored (string literals, ignored words).
    /// </summary>
    sealed class SourceWord
    {
        private readonly string _word;
        private SourceWord _next;
        private readonly SourceWord _previous;

        /// <summary>
        /// This overwrites previous._next, so if two words are created on the same predecessor,
        /// only the second is reachable going forward, although both still point back to it.
        /// </summary>
        public SourceWord(string word, bool isFirstInLine, SourceWord previous)
        {
            _word = word;
            IsFirstInLine = isFirstInLine;
            _previous = previous;
            if (previous != null) previous._next = this;
        }

        /// <summary>
        /// Word, value, Text, GetWord and ToString all return the same string.
        /// </summary>
        public string Word { get { return _word; } }

        public string value { get { return _word; } }

        public string Text { get { return _word; } }

        public string GetWord()
        {
            return _word;
        }

        public override string ToString()
        {
            return _word;
        }

        public bool IsFirstInLine { get; set; }

        public bool IsLastInLine
        {
            // Because this uses Next, comment and ignored words are skipped. A word followed only
            // by comments up to the end of the source counts as last in line.
            get { return Next == null || Next.IsFirstInLine; }
        }

        public bool IsComment { get; private set; }

        public bool IsIgnored { get; private set; }

        public bool IsSummary { get; private set; }

        public string Summary { get; private set; }

        public SourceWord Next
        {
            // Follows the raw link until it reaches a word that is neither comment nor ignored;
            // summary words are not skipped.
            get
            {
                SourceWord word = _next;
                while (word != null && (word.IsComment || word.IsIgnored)) word = word._next;
                return word;
            }
        }

        public SourceWord Previous
        {
            get
            {
                SourceWord word = _previous;
                while (word != null && (word.IsComment || word.IsIgnored)) word = word._previous;
                return word;
            }
        }

        /// <summary>
        /// The flags can only be set to true; nothing here clears them.
        /// </summary>
        public void SetIsComment()
        {
            IsComment = true;
        }

        public void SetIsIgnored()
        {
            IsIgnored = true;
        }

        public void SetIsSummary(string summary)
        {
            IsSummary = true;
            Summary = summary;
        }
    }

    /// <summary>
    /// Words that mark an XML summary in the source
    /// </summary>
    static class SourceWordConstants
    {
        public const string BeginSummary = "<summary>";
        public const string EndSummary = "</summary>";
    }
}
