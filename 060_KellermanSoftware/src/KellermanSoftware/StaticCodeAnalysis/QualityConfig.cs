using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using KellermanSoftware.StaticCodeAnalysis.Languages;
using TortaliaSoftware.StaticCodeAnalysis.QualityChecks;

namespace KellermanSoftware.StaticCodeAnalysis
{
    /// <summary>
    /// The checks and file search options of the scans
    /// </summary>
    public class QualityConfig
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="qualityChecks">The quality checks to run</param>
        public QualityConfig(List<IQualityCheck> qualityChecks)
        {
            QualityChecks = qualityChecks;

            // Every extension a language parser reads, as file search wildcards
            ValidExtensions = LanguageFactory.GetLanguages()
                .SelectMany(o => o.Extensions)
                .Select(o => "*" + o)
                .Distinct()
                .ToList();

            FilesToExclude = new List<string>();
            DirectoriesToExclude = new List<string>();
            DefaultCultureInfo = CultureInfo.InvariantCulture;
            IncludeTopFolderListOnReport = false;
        }

        /// <summary>
        /// The quality checks; a ConfigValue of -1 disables a check
        /// </summary>
        public List<IQualityCheck> QualityChecks { get; set; }

        /// <summary>
        /// Files to analyze, as wildcards (e.g. *.cs)
        /// </summary>
        public List<string> ValidExtensions { get; set; }

        /// <summary>
        /// Files to skip, as wildcards
        /// </summary>
        public List<string> FilesToExclude { get; set; }

        /// <summary>
        /// Directories to skip, as wildcards
        /// </summary>
        public List<string> DirectoriesToExclude { get; set; }

        /// <summary>
        /// Culture of the numbers and dates in the reports
        /// </summary>
        public CultureInfo DefaultCultureInfo { get; set; }

        /// <summary>
        /// List the subfolders of the scanned directory on the reports
        /// </summary>
        public bool IncludeTopFolderListOnReport { get; set; }
    }
}
