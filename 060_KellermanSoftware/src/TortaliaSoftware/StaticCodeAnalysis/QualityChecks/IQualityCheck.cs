using System.Collections.Generic;
using TortaliaSoftware.StaticCodeAnalysis.Languages;

namespace TortaliaSoftware.StaticCodeAnalysis.QualityChecks
{
    /// <summary>
    /// Performs a quality check and collects results
    /// </summary>
    public interface IQualityCheck
    {
        List<string> Extensions { get; }
        string Violation { get; }
        /// <summary>
        /// Key under which this check's value is looked up in configuration.
        /// </summary>
        string ConfigName { get; }

        /// <summary>
        /// The threshold a check compares against, settable so it can be changed from
        /// configuration.
        /// </summary>
        int ConfigValue { get; set; }

        /// <summary>
        /// Run a quality check on a file
        /// </summary>
        /// <param name="parser">The language parser holding the code file</param>
        /// <returns>A list of quality violations</returns>
        List<QualityViolation> PerformQualityCheck(BaseLanguageParser parser);
    }
}
