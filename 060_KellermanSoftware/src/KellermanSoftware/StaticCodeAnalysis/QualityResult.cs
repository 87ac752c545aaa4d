using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace KellermanSoftware.StaticCodeAnalysis
{
    /// <summary>
    /// The violations and totals of a scan. Files are scanned in parallel, so every Add method and
    /// the internal collections are safe to use from many threads.
    /// </summary>
    public class QualityResult
    {
        #region Private Variables

        private readonly object _locker = new object();
        private List<QualityViolation> _qualityViolations;
        private long _totalLinesAnalyzedWithCommentsAndBlankLines;
        private long _totalLinesOfCode;
        private long _totalLinesInMethods;
        private long _methodsAnalyzed;
        private long _totalNumberOfParameters;
        private long _totalNesting;
        private long _totalCyclomaticComplexity;

        #endregion

        #region Constructor

        /// <summary>
        /// The analysis starts when the result is made
        /// </summary>
        public QualityResult()
        {
            AnalysisStartDateTime = DateTime.Now;
            AnalysisEndDateTime = AnalysisStartDateTime;
            TopFoldersFound = new List<string>();
            QualityViolationsInternal = new ConcurrentBag<QualityViolation>();
            FilesAnalyzedInternal = new ConcurrentBag<string>();
            LargestFileForTotalLinesOfCode = string.Empty;
            MostComplexFile = string.Empty;
        }

        #endregion

        #region Internal collections

        /// <summary>
        /// Violations as the checks report them
        /// </summary>
        internal ConcurrentBag<QualityViolation> QualityViolationsInternal { get; private set; }

        /// <summary>
        /// Paths of the files analyzed
        /// </summary>
        internal ConcurrentBag<string> FilesAnalyzedInternal { get; private set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// The violations found; until set, the ones the checks reported
        /// </summary>
        public List<QualityViolation> QualityViolations
        {
            get
            {
                lock (_locker)
                {
                    if (_qualityViolations == null)
                        _qualityViolations = QualityViolationsInternal.ToList();
                }

                return _qualityViolations;
            }
            set { _qualityViolations = value; }
        }

        /// <summary>
        /// The folders scanned, or the subfolders of the scanned directory
        /// </summary>
        public List<string> TopFoldersFound { get; set; }

        /// <summary>
        /// Number of files per extension
        /// </summary>
        public Dictionary<string, int> FilesAnalyzedByExtension
        {
            get
            {
                return FilesAnalyzedInternal
                    .GroupBy(o => Path.GetExtension(o).ToLower())
                    .OrderBy(o => o.Key)
                    .ToDictionary(o => o.Key, o => o.Count());
            }
        }

        public DateTime AnalysisStartDateTime { get; set; }

        public DateTime AnalysisEndDateTime { get; set; }

        /// <summary>
        /// Time between start and end of the analysis
        /// </summary>
        public string TimeElapsed
        {
            get { return (AnalysisEndDateTime - AnalysisStartDateTime).ToString(); }
        }

        public int NumberOfFiles
        {
            get { return FilesAnalyzedInternal.Count; }
        }

        public long TotalLinesAnalyzedWithCommentsAndBlankLines
        {
            get { return Interlocked.Read(ref _totalLinesAnalyzedWithCommentsAndBlankLines); }
        }

        public long TotalLinesOfCode
        {
            get { return Interlocked.Read(ref _totalLinesOfCode); }
        }

        public long TotalLinesInMethods
        {
            get { return Interlocked.Read(ref _totalLinesInMethods); }
        }

        public long MethodsAnalyzed
        {
            get { return Interlocked.Read(ref _methodsAnalyzed); }
        }

        public long TotalNumberOfParameters
        {
            get { return Interlocked.Read(ref _totalNumberOfParameters); }
        }

        public long TotalNesting
        {
            get { return Interlocked.Read(ref _totalNesting); }
        }

        public long TotalCyclomaticComplexity
        {
            get { return Interlocked.Read(ref _totalCyclomaticComplexity); }
        }

        public double AverageLinesOfCodePerFile
        {
            get { return Average(TotalLinesOfCode, NumberOfFiles); }
        }

        public double AverageMethodsPerFile
        {
            get { return Average(MethodsAnalyzed, NumberOfFiles); }
        }

        public double AverageLinesOfCodePerMethod
        {
            get { return Average(TotalLinesInMethods, MethodsAnalyzed); }
        }

        public double AverageNumberOfParametersPerMethod
        {
            get { return Average(TotalNumberOfParameters, MethodsAnalyzed); }
        }

        public double AverageCyclomaticComplexityPerMethod
        {
            get { return Average(TotalCyclomaticComplexity, MethodsAnalyzed); }
        }

        public double AverageNestingPerMethod
        {
            get { return Average(TotalNesting, MethodsAnalyzed); }
        }

        public int TotalQualityViolations
        {
            get { return QualityViolations.Count; }
        }

        public double AverageQualityViolationsPerFile
        {
            get { return Average(TotalQualityViolations, NumberOfFiles); }
        }

        /// <summary>
        /// Lines of code of the largest file
        /// </summary>
        public int LargestLinesOfCode { get; private set; }

        /// <summary>
        /// Path of the largest file
        /// </summary>
        public string LargestFileForTotalLinesOfCode { get; private set; }

        /// <summary>
        /// Highest cyclomatic complexity reported for a method
        /// </summary>
        public int HighestComplexity { get; private set; }

        /// <summary>
        /// Path of the file of the most complex method
        /// </summary>
        public string MostComplexFile { get; private set; }

        /// <summary>
        /// Name of the most complex method
        /// </summary>
        public string MostComplexMethod { get; private set; }

        #endregion

        #region Add Methods

        public void AddToTotalLinesAnalyzedWithCommentsAndBlankLines(int lines)
        {
            Interlocked.Add(ref _totalLinesAnalyzedWithCommentsAndBlankLines, lines);
        }

        /// <summary>
        /// Adds the lines of code of a file and keeps the largest file
        /// </summary>
        public void AddToTotalLinesOfCode(string filePath, int lines)
        {
            Interlocked.Add(ref _totalLinesOfCode, lines);

            lock (_locker)
            {
                if (lines > LargestLinesOfCode)
                {
                    LargestLinesOfCode = lines;
                    LargestFileForTotalLinesOfCode = filePath;
                }
            }
        }

        public void AddTotalLinesInMethods(int lines)
        {
            Interlocked.Add(ref _totalLinesInMethods, lines);
        }

        public void AddToMethodsAnalyzed(int methods)
        {
            Interlocked.Add(ref _methodsAnalyzed, methods);
        }

        public void AddToTotalNumberOfParameters(int parameters)
        {
            Interlocked.Add(ref _totalNumberOfParameters, parameters);
        }

        public void AddToTotalNesting(int nesting)
        {
            Interlocked.Add(ref _totalNesting, nesting);
        }

        public void AddToTotalCyclomaticComplexity(long complexity)
        {
            Interlocked.Add(ref _totalCyclomaticComplexity, complexity);
        }

        /// <summary>
        /// Keeps the method with the highest cyclomatic complexity
        /// </summary>
        public void CalcHighestMethodComplexity(string filePath, string method, int complexity)
        {
            lock (_locker)
            {
                if (complexity > HighestComplexity)
                {
                    HighestComplexity = complexity;
                    MostComplexFile = filePath;
                    MostComplexMethod = method;
                }
            }
        }

        #endregion

        private static double Average(long total, long count)
        {
            return count == 0 ? 0 : (double) total / count;
        }
    }
}
