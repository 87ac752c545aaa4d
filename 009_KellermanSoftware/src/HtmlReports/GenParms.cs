/*
 * Holds the state shared by one report run: table and row counters, the output buffer, the primary
 * and current template settings, and configuration.
 */
namespace KellermanSoftware.HtmlReports
{
    internal class GenParms
    {
        public int TableCount { get; set; }
        public int RowCount { get; set; }
        public System.Text.StringBuilder SbTables { get; set; }
        public TemplateSettings PrimaryTemplateSettings { get; set;}
        public TemplateSettings Settings { get; set; }
        public HTMLReports.HtmlReportsConfiguration Config { get; set; }
    }
}
