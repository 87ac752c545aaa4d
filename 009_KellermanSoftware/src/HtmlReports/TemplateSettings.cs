/*
 * Parses an HTML template into the pieces the table writer reuses. These are the sample table and
 * heading blocks, the begin tags for the table, header row, header cell, and the group, normal and
 * alternate rows and their cells, along with link styles and indents. The constructor runs the
 * loaders in a fixed order, because later ones search the TableBlock and TableHeadingBlock filled
 * in by earlier ones. A missing required tag throws HtmlReportsException, so construction fails on
 * a template without them.
 */
using System.Text.RegularExpressions;
using KellermanSoftware.Compare;
using KellermanSoftware.HTMLReports;

namespace KellermanSoftware.HtmlReports
{
    internal class TemplateSettings
    {
        #region Private
        /// <summary>
        /// Matches colspan or COLSPAN but not mixed case, with optional spaces around the equals
        /// sign, optional quotes and the digits, such as colspan = '3'.
        /// </summary>
        private const string _colspanPattern = @"(colspan|COLSPAN)\s*=\s*['""]*\d+['""]*";
        /// <summary>
        /// [^\&gt;]* allows any characters, or none, after the id's closing quote. So &lt;div
        /// id="tableHeading"&gt; with nothing before "&gt;" also matches.
        /// </summary>
        private const string _tableHeaderDivPattern = @"<div\s+id=[""']{1}tableHeading['""]{1}[^\>]*>";
        #endregion

        #region Published Properties
        public string TemplateText { get; set; }
        
        public string TableHeadingBlock { get; set; }
        public string TableHeadingField { get; set; }

        public string TableBlock { get; set; }
        public string HeaderRowBeginTag { get; set; }
        public int RowIndent { get; set; }
        /// <summary>
        /// Indents derive from the header row's indent: with RowIndent 8, cells are indented 12
        /// spaces and cell values 16.
        /// </summary>
        public int ColumnIndent { get { return RowIndent + 4;} }
        public int ColumnValueIndent { get { return ColumnIndent + 4; } }
        public string HeaderColumnBeginTag { get; set; }
        public int HeaderColumnIndent { get; set; }
        public string TableBeginTag { get; set; }
        public int TableIndent { get; set; }
        public string TrGroupBeginTag { get; set; }
        public string TrNormalBeginTag { get; set; }
        public string TrAltBeginTag { get; set; }
        public string TdGroupBeginTag { get; set; }
        public string TdNormalBeginTag { get; set; }
        public string TdAltBeginTag { get; set; }
        public string HrefStyle { get; set; }
        public string HrefAltStyle { get; set; }
        #endregion

        #region Private Variables
        /// <summary>
        /// Regular expression to get the div pattern
        /// </summary>
        private Regex _tableHeaderDivRegex = new Regex(_tableHeaderDivPattern,
            RegexOptions.Compiled
            | RegexOptions.Multiline);
        
        /// <summary>
        /// Regular expression to get the span pattern
        /// </summary>
        private Regex _colSpanRegex = new Regex(_colspanPattern,         
            RegexOptions.Compiled
            | RegexOptions.Multiline);
        #endregion

        #region Constructor
        /// <summary>
        /// Parsing happens right away, so a template lacking a required tag throws here.
        /// </summary>
        public TemplateSettings(string templateText)
        {
            LoadSettingsFromTemplate(templateText);
        }

        /// <summary>
        /// Loads the template and parses all the tags for heading, table body
        /// </summary>
        private void LoadSettingsFromTemplate(string templateText)
        {
            TemplateText = templateText;
            // TableBlock must be loaded first, since every later loader except
            // LoadTableHeadingBlock searches within it, and LoadTableHeaderSpan in turn needs
            // TableHeadingBlock.
            LoadTableBlock();
            LoadTableHeadingBlock();
            LoadTableHeaderSpan();
            LoadTableBeginTag();
            LoadHeaderRowSettings();
            LoadRowSettings();
        }
        #endregion

        #region Load
        private void LoadRowSettings()
        {
            LoadGroupRowSettings();
            LoadNormalRowSettings();
            LoadAltRowSettings();
        }

        /// <summary>
        /// Reads the group row's tr begin tag and the first td in that row. The td's colspan is
        /// removed because WriteGroup in TagLogic writes its own colspan in front of the remaining
        /// attributes. Unlike the normal and alternate rows, no link style is read here.
        /// </summary>
        private void LoadGroupRowSettings()
        {
            //Load <tr id="groupRow">
            TrGroupBeginTag = StringUtil.GetTag(TableBlock, "<tr id=\"groupRow\"", ">");
            if (string.IsNullOrEmpty(TrGroupBeginTag))
            {
                throw new HtmlReportsException(
                        "Template is missing required HTML Tag <tr id=\"groupRow\" which is used for generating tables.");
            }

            //Get entire TR block
            string trBlock = StringUtil.GetTag(TableBlock, "<tr id=\"groupRow\"", "</tr>");

            //Load <td>
            TdGroupBeginTag = StringUtil.GetTag(trBlock, "<td", ">");
            // For <td colspan="2" class="g"> the match is colspan="2" and the tag becomes <td
            // class="g">, with two spaces left between <td and class.
            var match = _colSpanRegex.Match(TdGroupBeginTag);
            if (match.Success)
            {
                //Remove this since we will be setting it in a different place
                TdGroupBeginTag = TdGroupBeginTag.Replace(match.Value, string.Empty);
            }

        }

        /// <summary>
        /// Alternate-row counterpart of LoadNormalRowSettings, filling TrAltBeginTag, TdAltBeginTag
        /// and HrefAltStyle.
        /// </summary>
        private void LoadAltRowSettings()
        {
            //Load <tr id="altRow">
            TrAltBeginTag = StringUtil.GetTag(TableBlock, "<tr id=\"altRow\"", ">");
            if (string.IsNullOrEmpty(TrAltBeginTag))
            {
                throw new HtmlReportsException(
                        "Template is missing required HTML Tag <tr id=\"altRow\" which is used for generating tables.");
            }

            //Get entire TR block
            string trBlock = StringUtil.GetTag(TableBlock, "<tr id=\"altRow\"", "</tr>");

            //Load <td>
            TdAltBeginTag = StringUtil.GetTag(trBlock, "<td", ">");

            //Load <href style>
            HrefAltStyle = GetHrefStyle(trBlock);
        }

        /// <summary>
        /// The tr must be written exactly as &lt;tr id="normalRow", with id first and in double
        /// quotes, or the search fails and this throws; the td tag comes from the first &lt;td in
        /// that row.
        /// </summary>
        private void LoadNormalRowSettings()
        {
            //Load <tr id="normalRow">
            TrNormalBeginTag = StringUtil.GetTag(TableBlock, "<tr id=\"normalRow\"", ">");
            if (string.IsNullOrEmpty(TrNormalBeginTag))
            {
                throw new HtmlReportsException(
                        "Template is missing required HTML Tag <tr id=\"normalRow\" which is used for generating tables.");
            }

            //Get entire TR block
            string trBlock = StringUtil.GetTag(TableBlock, "<tr id=\"normalRow\"", "</tr>");

            //Load <td>
            TdNormalBeginTag = StringUtil.GetTag(trBlock, "<td", ">");

            //Load <href style>
            HrefStyle = GetHrefStyle(trBlock);

        }

        /// <summary>
        /// Takes the first link in the row block and returns its style attribute, trying double
        /// quotes before single quotes.
        /// </summary>
        private string GetHrefStyle(string trBlock)
        {
            string absoluteTag = StringUtil.GetTag(trBlock, "<a", "</a");
            string results = StringUtil.GetTag(absoluteTag, "style=\"", "\"");
            if (string.IsNullOrEmpty(results))
            {
                results = StringUtil.GetTag(absoluteTag, "style='", "'");
            }

            return results;
        }

        /// <summary>
        /// Extracts the settings for the table heading span
        /// </summary>
        private void LoadTableHeaderSpan()
        {
            // The span must appear inside the heading block as <span id="tableHeadingField"; the
            // whole span up to </span> is kept so TagLogic can swap its text.
            TableHeadingField = StringUtil.GetTag(TableHeadingBlock, "<span id=\"tableHeadingField\"", "</span>");

            //Required tag
            if (string.IsNullOrEmpty(TableHeadingField))
            {
                throw new HtmlReportsException(
                    "Template is missing required HTML Tag <span id=\"tableHeadingField\" which is used for the table heading");
            }
        }

        private void LoadTableBeginTag()
        {
            // No separate check guards TableBlock, so a template without a <table tag fails here
            // when no begin tag is found.
            TableBeginTag = StringUtil.GetTag(TableBlock, "<table", ">");

            //Required tag
            if (string.IsNullOrEmpty(TableBeginTag))
            {
                throw new HtmlReportsException(
                    "Template is missing required HTML Tag <table which is used for generating tables.");
            }

            // TableIndent is measured on the closing tag's line, and TagLogic indents both the
            // opening and closing table tags by it.
            string endtag = StringUtil.GetTag(TableBlock, "</table", ">");
            TableIndent = StringUtil.GetIndentionForTag(TableBlock, endtag);
        }

        private void LoadTableBlock()
        {
            TableBlock = StringUtil.GetTag(TemplateText, "<table", "</table>");
        }

        private void LoadHeaderRowSettings()
        {
            HeaderRowBeginTag = StringUtil.GetTag(TableBlock, "<tr id=\"tableHeaderRow\"", ">");
            // RowIndent is measured before the check below; every row and cell indent that
            // TagLogic writes derives from it.
            RowIndent = StringUtil.GetIndentionForTag(TableBlock, HeaderRowBeginTag);

            //Required tag
            if (string.IsNullOrEmpty(HeaderRowBeginTag))
            {
                throw new HtmlReportsException(
                        "Template is missing required HTML Tag <tr id=\"tableHeaderRow\" which is used for generating tables.");
            }
            
            string headerRowBlock = StringUtil.GetTag(TableBlock, "<tr id=\"tableHeaderRow\"", "</tr>");
            HeaderColumnBeginTag = StringUtil.GetTag(headerRowBlock, "<th", ">");
            HeaderColumnIndent = StringUtil.GetIndentionForTag(TableBlock, HeaderColumnBeginTag);

            //Required tag
            if (string.IsNullOrEmpty(HeaderColumnBeginTag))
            {
                throw new HtmlReportsException(
                        "Template is missing required HTML Tag <th> which is used for generating tables.");
            }

        }

        private void LoadTableHeadingBlock()
        {
            // The regex needs id to be the first attribute of the div, in single or double quotes;
            // the block then runs from that exact opening tag to </div>.
            Match match = _tableHeaderDivRegex.Match(TemplateText);

            if (!match.Success)
            {
                throw new HtmlReportsException(
                    "Template is missing required HTML Tag <div id=\"tableHeading\" which is used for the table heading.");
            }

            TableHeadingBlock = StringUtil.GetTag(TemplateText, match.Value, "</div>");
        }
        #endregion
    }
}
