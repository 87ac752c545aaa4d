using System;

namespace KellermanSoftware.HTMLReports
{
    /// <summary>
    /// Thrown for a template or report definition that can't be used
    /// </summary>
    public class HtmlReportsException : Exception
    {
        public HtmlReportsException(string message) : base(message)
        {
        }
    }
}
