using System.Collections.Generic;

namespace KellermanSoftware.HtmlReports
{
    public class ReportDefinition
    {
        /// <summary>
        /// The defaults give a usable report: the BlackAndBlue template and the same text for table
        /// heading, H1 and title.
        /// </summary>
        public ReportDefinition()
        {
            Config = new HTMLReports.HtmlReportsConfiguration();
            TemplateName = HTMLReports.TemplateName.BlackAndBlue;
            TemplateText = null;

            TableHeading = "HTML Reports";
            // This starts as an empty list rather than null, so callers can add columns directly.
            CustomColumns = new List<HTMLReports.HtmlColumn>();

            H1 = "HTML Reports";
            Title = "HTML Reports";
        }

        /// <summary>
        /// Config
        /// </summary>
        public HTMLReports.HtmlReportsConfiguration Config { get; set; }

        /// <summary>
        /// The pre-built text template to use
        /// </summary>
        public HTMLReports.TemplateName TemplateName { get; set; }

        /// <summary>
        /// Optionally you can pass in your own template as text
        /// </summary>
        public string TemplateText { get; set; }

        /// <summary>
        /// Optional heading above table
        /// </summary>
        public string TableHeading { get; set; }

        /// <summary>
        /// H1 tag is usually used above all other text 
        /// </summary>
        public string H1 { get; set; }

        /// <summary>
        /// Title that shows on HTML page
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Custom columns defined
        /// </summary>
        public System.Collections.Generic.List<HTMLReports.HtmlColumn> CustomColumns { get; set; }
    }
}
