using System.Collections.Generic;
using KellermanSoftware.StaticCodeAnalysis.QualityChecks.C;
using KellermanSoftware.StaticCodeAnalysis.QualityChecks.CPlusPlus;
using KellermanSoftware.StaticCodeAnalysis.QualityChecks.CSharp;

namespace KellermanSoftware.StaticCodeAnalysis.QualityChecks
{
    /// <summary>
    /// The quality checks with their default values
    /// </summary>
    public static class QualityCheckFactory
    {
        /// <summary>
        /// A new instance of every quality check on each call
        /// </summary>
        public static List<IQualityCheck> GetQualityChecks()
        {
            return new List<IQualityCheck>
            {
                new CSharpCyclomaticComplexity(),
                new CSharpGoTo(),
                new CSharpNotImplemented(),
                new CSharpLockThis(),
                new CSharpBaseException(),
                new CSharpRethrow(),
                new CCyclomaticComplexity(),
                new CPlusPlusCyclomaticComplexity()
            };
        }
    }
}
