using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using KellermanSoftware.HTMLReports;

namespace KellermanSoftware.HtmlReports
{
    /// <summary>
    /// Builds an HTML page of one or more tables from lists of objects or dictionaries. The first
    /// table's template is the page; its H1 and title are used.
    /// </summary>
    public class HtmlReportsGenerator
    {
        #region Private
        private readonly GenParms _parms = new GenParms { SbTables = new StringBuilder() };
        private string _primaryTemplateText;
        private string _h1;
        private string _title;
        #endregion

        #region Constructor
        /// <summary>
        /// Checks the licence; throws when it is not valid
        /// </summary>
        public HtmlReportsGenerator(string userName, string licenseKey)
        {
            LicenseChecker.CheckLicense(userName, licenseKey);
        }
        #endregion

        #region Add Tables
        /// <summary>
        /// Adds a table of the public properties of each item (or the custom columns of the
        /// definition, when it has any)
        /// </summary>
        public void AddTableFromList<T>(IList<T> list, ReportDefinition reportDefinition) where T : class, new()
        {
            List<HtmlColumn> columns = reportDefinition.CustomColumns;
            if (columns == null || columns.Count == 0)
            {
                columns = typeof(T).GetProperties()
                    .Select(o => new HtmlColumn(o.Name, o.Name, string.Empty, false))
                    .ToList();
            }

            TagLogic tagLogic = StartTable(reportDefinition, columns);
            tagLogic.GenerateTableFromList(list, columns);
        }

        /// <summary>
        /// Adds a table using a template given as text and the default configuration
        /// </summary>
        public void AddTableFromList<T>(IList<T> list, string tableHeading, string templateText, List<HtmlColumn> customColumns) where T : class, new()
        {
            var reportDefinition = new ReportDefinition();
            reportDefinition.TableHeading = tableHeading;
            reportDefinition.TemplateText = templateText;
            reportDefinition.CustomColumns = customColumns;
            AddTableFromList(list, reportDefinition);
        }

        /// <summary>
        /// Adds a table of rows given as dictionaries of column name and value; without custom
        /// columns the keys of the first row are the columns
        /// </summary>
        public void AddTableFromListDictionary(List<Dictionary<string, object>> rows, ReportDefinition reportDefinition)
        {
            List<HtmlColumn> columns = reportDefinition.CustomColumns;
            if (columns == null || columns.Count == 0)
            {
                columns = rows.Count == 0
                    ? new List<HtmlColumn>()
                    : rows[0].Keys.Select(o => new HtmlColumn(o, o, string.Empty, false)).ToList();
            }

            TagLogic tagLogic = StartTable(reportDefinition, columns);
            tagLogic.GenerateTableFromListDictionary(rows, columns);
        }

        /// <summary>
        /// Loads the table's template and configuration and writes the delimiter and heading
        /// </summary>
        private TagLogic StartTable(ReportDefinition reportDefinition, List<HtmlColumn> columns)
        {
            string templateText = string.IsNullOrEmpty(reportDefinition.TemplateText)
                ? TemplateFactory.GetTemplate(reportDefinition.TemplateName)
                : reportDefinition.TemplateText;

            _parms.Settings = new TemplateSettings(templateText);
            _parms.Config = reportDefinition.Config ?? new HtmlReportsConfiguration();

            var tagLogic = new TagLogic(_parms);
            if (_parms.TableCount == 0)
            {
                _parms.PrimaryTemplateSettings = _parms.Settings;
                _primaryTemplateText = templateText;
                _h1 = reportDefinition.H1;
                _title = reportDefinition.Title;
            }
            else
            {
                tagLogic.GenerateTableDelimiter();
            }

            _parms.TableCount++;

            //Groups start over in each table
            foreach (HtmlColumn column in columns)
            {
                column.LastGroupThatWasOutput = null;
            }

            if (!string.IsNullOrEmpty(reportDefinition.TableHeading))
            {
                tagLogic.GenerateTableHeading(reportDefinition.TableHeading);
            }

            return tagLogic;
        }
        #endregion

        #region Generate
        /// <summary>
        /// The whole HTML page
        /// </summary>
        private string GenerateToString()
        {
            if (_parms.TableCount == 0)
            {
                throw new HtmlReportsException("No tables have been added to the report.");
            }

            var tagLogic = new TagLogic(_parms);
            string htmlText = tagLogic.InsertTableText(_primaryTemplateText);

            if (_h1 != null)
            {
                htmlText = tagLogic.ReplaceH1(htmlText, _h1);
            }

            if (_title != null)
            {
                htmlText = tagLogic.ReplaceTitle(htmlText, _title);
            }

            return htmlText;
        }

        /// <summary>
        /// Writes the report to a file (UTF-8)
        /// </summary>
        public void GenerateToFile(string filePath)
        {
            File.WriteAllText(filePath, GenerateToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Writes the report to a stream (UTF-8); the stream stays open
        /// </summary>
        public void GenerateToStream(Stream outputStream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(GenerateToString());
            outputStream.Write(bytes, 0, bytes.Length);
            outputStream.Flush();
        }
        #endregion
    }
}
