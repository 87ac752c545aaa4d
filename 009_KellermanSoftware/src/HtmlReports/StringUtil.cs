namespace KellermanSoftware.Compare
{
    /// <summary>
    /// Tag helpers used to read and fill the HTML templates
    /// </summary>
    internal static class StringUtil
    {
        /// <summary>
        /// The text from the first startTag through the first endTag after it, both included;
        /// empty when either is missing
        /// </summary>
        public static string GetTag(string text, string startTag, string endTag)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(startTag))
                return string.Empty;

            int start = text.IndexOf(startTag, System.StringComparison.Ordinal);
            if (start < 0)
                return string.Empty;

            int end = text.IndexOf(endTag, start + startTag.Length, System.StringComparison.Ordinal);
            if (end < 0)
                return string.Empty;

            return text.Substring(start, end + endTag.Length - start);
        }

        /// <summary>
        /// The text between the first startTag and the first endTag after it, both left out;
        /// empty when either is missing
        /// </summary>
        public static string GetBetweenTags(string text, string startTag, string endTag)
        {
            string tag = GetTag(text, startTag, endTag);
            if (tag.Length == 0)
                return string.Empty;

            return tag.Substring(startTag.Length, tag.Length - startTag.Length - endTag.Length);
        }

        /// <summary>
        /// The number of blanks before the tag on its line; 0 when the tag is missing
        /// </summary>
        public static int GetIndentionForTag(string text, string tag)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(tag))
                return 0;

            int index = text.IndexOf(tag, System.StringComparison.Ordinal);
            int indent = 0;
            while (index - indent - 1 >= 0 && (text[index - indent - 1] == ' ' || text[index - indent - 1] == '\t'))
                indent++;

            return indent;
        }

        /// <summary>
        /// Replaces the text inside the first &lt;tagName ...&gt;...&lt;/tagName&gt;; the text is
        /// returned unchanged when the tag is missing
        /// </summary>
        public static string ReplaceHtmlTagValue(string htmlText, string tagName, string value)
        {
            string tag = GetTag(htmlText, "<" + tagName, "</" + tagName + ">");
            int valueStart = tag.IndexOf('>') + 1;
            if (tag.Length == 0 || valueStart <= 0)
                return htmlText;

            string newTag = tag.Substring(0, valueStart) + value + "</" + tagName + ">";
            int index = htmlText.IndexOf(tag, System.StringComparison.Ordinal);
            return htmlText.Substring(0, index) + newTag + htmlText.Substring(index + tag.Length);
        }
    }
}
