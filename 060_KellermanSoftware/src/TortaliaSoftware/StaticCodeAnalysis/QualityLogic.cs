using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TortaliaSoftware.CsvReports;
using KellermanSoftware.ExcelReports;
using TortaliaSoftware.FileSearchLibrary;
using TortaliaSoftware.HTMLReports;
using TortaliaSoftware.HtmlReports;
using TortaliaSoftware.QualityChecker;
using TortaliaSoftware.StaticCodeAnalysis.Languages;
using TortaliaSoftware.StaticCodeAnalysis.QualityChecks;
using Newtonsoft.Json;

namespace TortaliaSoftware.StaticCodeAnalysis
{
    /// <summary>
    /// Entry point for scanning, baselining and exporting. Config is built once per instance, and
    /// every scan and export reads its checks, exclusions, extensions and culture.
    /// </summary>
    public class QualityLogic
    {
        /// <summary>
        /// Quality configuration
        /// </summary>
        public QualityConfig Config { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public QualityLogic()
        {
            //Empty username and key are valid for trial version of the software
            LicenseChecker.CheckLicense(string.Empty, string.Empty);

            // Same order as the licensed constructor: license check first, then configuration.
            Initialize();
        }

        /// <summary>
        /// Constructor for a user with a valid license
        /// </summary>
        /// <param name="userName">Your user name used to register</param>
        /// <param name="licenseKey">Your license key emailed after registration and payment.</param>
        public QualityLogic(string userName, string licenseKey)
        {
            // The license check runs before Initialize, so Config is built only once the check
            // returns.
            LicenseChecker.CheckLicense(userName, licenseKey);
            Initialize();
        }

        /// <summary>
        /// Initialize class
        /// </summary>
        private void Initialize()
        {
            //Load default quality checks
            var qualityChk = QualityCheckFactory.GetQualityChecks();
            // Config wraps the default checks. Changes to it affect every later scan on this
            // instance.
            Config = new QualityConfig(qualityChk);
        }

        /// <summary>
        /// Disable all quality checks (set value to -1)
        /// </summary>
        public void DisableAllQualityChecks()
        {
            // Sets every check to -1, the value the scan treats as disabled. Callers then enable
            // only the checks they want.
            foreach (var qualityCheck in Config.QualityChecks)
                qualityCheck.ConfigValue = -1;
        }

        /// <summary>
        /// Check for quality violations for all files in the directory and all subdirectories.
        /// </summary>
        /// <param name="directoryPath">Directory path name</param>
        /// <param name="baselineViolations">Violations that should not be reported</param>
        /// <returns>QualityResult</returns>
        public QualityResult GetQualityViolationsForDirectory(string directoryPath,
            List<QualityViolation> baselineViolations = null)
        {
            //Validate the directory exists
            if (string.IsNullOrEmpty(directoryPath))
                throw new ArgumentNullException("directoryPath");

            if (!Directory.Exists(directoryPath))
                throw new DirectoryNotFoundException("Directory does not exist: " + directoryPath);

            var qualityResult = new QualityResult();
            // Top folders are listed before the scan. When the option is off the list stays empty,
            // not null.
            FindTopFolders(directoryPath, qualityResult);


            var fileSearch = LibraryFactory.GetFileSearchLogic();

            //Setup the options for the file search 
            var searchParms = new SearchParms(true);
            searchParms.IncludeSubfolders = true;
            searchParms.DirectoriesToExclude = Config.DirectoriesToExclude;
            searchParms.FilesToExclude = Config.FilesToExclude;
            searchParms.DirectoriesToSearch.Add(directoryPath);
            searchParms.SearchExpressionType = SearchExpressionType.FilesOnly;
            // No cap on results. Every matching file under the search roots is scanned.
            searchParms.MaxSearchResults = int.MaxValue;
            // Only files with the configured extensions are searched. Exclusions come from the
            // same Config.
            searchParms.FilesToInclude = Config.ValidExtensions;
            
            // The file search is streamed into parallel workers. Every worker writes into the same
            // qualityResult.
            Parallel.ForEach(fileSearch.SearchFiles(searchParms), file =>
                GetQualityViolationsForFile(file, qualityResult));

            // Baselines are removed only after all files finish, so the totals and averages still
            // count baselined violations.
            var filteredBaselines = FilterBaselineViolations(qualityResult.QualityViolations, baselineViolations);

            //Sort the final violations
            qualityResult.QualityViolations = SortQualityViolations(filteredBaselines);
            // End time is taken after filtering and sorting, so elapsed time covers them.
            qualityResult.AnalysisEndDateTime = DateTime.Now;

            return qualityResult;
        }

        /// <summary>
        /// Check for quality violations for all files in the directories and all subdirectories.
        /// </summary>
        /// <param name="directories">Directories to search</param>
        /// <param name="baselineViolations">Violations that should not be reported</param>
        /// <returns>QualityResult</returns>
        public QualityResult GetQualityViolationsForDirectories(List<string> directories,
            List<QualityViolation> baselineViolations = null)
        {
            //Validate the directory exists
            if (directories == null)
                throw new ArgumentNullException("directories");

            // An empty list is rejected instead of returning an empty result.
            if (directories.Count == 0)
                throw new ArgumentException("No directories were passed in");

            foreach (var directoryPath in directories)
            {
                // All paths are checked before any scanning, so one missing directory fails the
                // call with no partial work.
                if (!Directory.Exists(directoryPath))
                    throw new DirectoryNotFoundException("Directory does not exist: " + directoryPath);
            }


            var qualityResult = new QualityResult();
            // Stores the caller's list itself as the top folders, regardless of
            // IncludeTopFolderListOnReport.
            qualityResult.TopFoldersFound = directories;

            var fileSearch = LibraryFactory.GetFileSearchLogic();

            //Setup the options for the file search 
            var searchParms = new SearchParms(true);
            searchParms.IncludeSubfolders = true;
            searchParms.DirectoriesToExclude = Config.DirectoriesToExclude;
            searchParms.FilesToExclude = Config.FilesToExclude;
            foreach (var directoryPath in directories)
                searchParms.DirectoriesToSearch.Add(directoryPath);
            searchParms.SearchExpressionType = SearchExpressionType.FilesOnly;
            searchParms.MaxSearchResults = int.MaxValue;
            searchParms.FilesToInclude = Config.ValidExtensions;
            
            Parallel.ForEach(fileSearch.SearchFiles(searchParms), file =>
                GetQualityViolationsForFile(file, qualityResult));

            var filteredBaselines = FilterBaselineViolations(qualityResult.QualityViolations, baselineViolations);

            //Sort the final violations
            qualityResult.QualityViolations = SortQualityViolations(filteredBaselines);
            qualityResult.AnalysisEndDateTime = DateTime.Now;

            return qualityResult;
        }


        /// <summary>
        /// If requested, get the directories in the root folder. It was the first folder passed in
        /// and any subdirectories the code will search.
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="result"></param>
        private void FindTopFolders(string directoryPath, QualityResult result)
        {
            // Always reset to an empty list, so report code can count it without a null check.
            result.TopFoldersFound = new List<string>();

            if (Config.IncludeTopFolderListOnReport)
            {
                result.TopFoldersFound = Directory.GetDirectories(directoryPath, "*", SearchOption.TopDirectoryOnly)
                    .ToList();
            }
        }

        #region Quality Violations

        /// <summary>
        /// Check for quality violations for a file
        /// </summary>
        /// <param name="filePath">File path name</param>
        /// <param name="baselineViolations">Violations that should not be reported</param>
        /// <returns>QualityResult</returns>
        public QualityResult GetQualityViolationsForFile(string filePath,
            List<QualityViolation> baselineViolations = null)
        {
            //Validate the file exists
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException("filePath");

            if (!File.Exists(filePath))
                throw new FileNotFoundException("File does not exist: " + filePath);

            var qualityResult = new QualityResult();
            GetQualityViolationsForFile(filePath, qualityResult, baselineViolations);

            // Baselines are applied here, after the file's checks have run.
            var filteredBaselines = FilterBaselineViolations(qualityResult.QualityViolations, baselineViolations);

            //Sort the final violations
            qualityResult.QualityViolations = SortQualityViolations(filteredBaselines);
            qualityResult.AnalysisEndDateTime = DateTime.Now;

            return qualityResult;
        }

        /// <summary>
        /// Load baseline violations
        /// </summary>
        /// <param name="filePath">File path to load from</param>
        public List<QualityViolation> LoadBaselineViolations(string filePath)
        {
            string jsonString = File.ReadAllText(filePath);
            // A file holding JSON null yields null, and a null baseline disables filtering in the
            // scan methods.
            List<QualityViolation> violations = JsonConvert.DeserializeObject<List<QualityViolation>>(jsonString);
            return violations;
        }


        /// <summary>
        /// Save baseline violations. Because violations change line numbers and maybe the text (i.e. if we later
        /// have a rule that eliminates ints) we only save the directory, file name, method signature, and violation name.
        /// If there is a match of just the violation, then it is considered part of the baseline.
        /// </summary>
        /// <param name="violations">Baseline violation list</param>
        /// <param name="filePath">File path to save to</param>
        public void SaveBaselineViolations(List<QualityViolation> violations, string filePath)
        {
            foreach (var violation in violations)
            {
                // Line number and message are cleared so a later scan still matches after code
                // moves or wording changes. This changes the caller's violation objects, not
                // copies.
                violation.LineNumber = null;
                violation.Message = string.Empty;
            }
            
            // Written as compact JSON. LoadBaselineViolations reads the same list shape back.
            string jsonString = JsonConvert.SerializeObject(violations);
            File.WriteAllText(filePath, jsonString);
        }

        /// <summary>
        /// Export quality violations to json file
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="filePath">File path name</param>
        public void ExportViolationsToJsonFile(QualityResult result, string filePath)
        {
            // Indented for a readable file. The string and stream exports use compact JSON.
            string jsonString = JsonConvert.SerializeObject(result, Formatting.Indented);

            File.WriteAllText(filePath, jsonString);
        }

        /// <summary>
        /// Export quality violations to json string
        /// </summary>
        /// <param name="result">Quality result</param>        
        /// <returns>Json string</returns>
        public string ExportViolationsToJsonString(QualityResult result)
        {
            string jsonString = JsonConvert.SerializeObject(result);
            return jsonString;
        }


        /// <summary>
        /// Export quality violations to a string
        /// </summary>
        /// <param name="result">Quality result</param>        
        /// <returns>Violations string</returns>
        public string ExportViolationsToString(QualityResult result)
        {
            // No violations gives an empty string, not a header line.
            if (result.QualityViolations.Count == 0)
                return String.Empty;

            // Capacity guesses about 100 characters per line. For example, 50 violations reserve
            // 5000 characters.
            var sb = new StringBuilder(result.QualityViolations.Count * 100);
            
            foreach (var qualityViolation in result.QualityViolations)
            {
                sb.AppendLine(
                    $"{qualityViolation.Message} See line {qualityViolation.LineNumber}");
            }

            return sb.ToString();
        }


        /// <summary>
        /// Export quality violations to json stream
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="outputStream">Output stream</param>
        public void ExportViolationsToJsonStream(QualityResult result, Stream outputStream)
        {
            string jsonString = JsonConvert.SerializeObject(result);
            // The writer is flushed but not disposed, so the caller's stream stays open.
            var sw = new StreamWriter(outputStream, Encoding.UTF8);
            sw.WriteLine(jsonString);
            sw.Flush();

            // Rewinds after writing so the caller can read the JSON from the start. Non-seekable
            // streams are left at the end.
            if (outputStream.CanSeek)
                outputStream.Seek(0, SeekOrigin.Begin);
        }
        
        /// <summary>
        /// Export quality violations to a CSV file
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="filePath">File path name</param>
        public void ExportViolationsToCsvFile(QualityResult result, string filePath)
        {
            LibraryFactory.GetCsvWriter().ClassListToCsvFile(result.QualityViolations, filePath);
        }

        /// <summary>
        /// Export quality violations to CSV string
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <returns>CSV string</returns>
        public string ExportViolationsToCsvString(QualityResult result)
        {
            return LibraryFactory.GetCsvWriter().ClassListToCsvString(result.QualityViolations);
        }
        public void ExportViolationsToCsvStream(QualityResult result, Stream outputStream)
        {
            var csv = LibraryFactory.GetCsvWriter().ClassListToCsvString(result.QualityViolations);
            var sw = new StreamWriter(outputStream, Encoding.UTF8);
            sw.WriteLine(csv);
            sw.Flush();

            // Rewinds after writing so the caller can read the CSV from the start. Non-seekable
            // streams are left at the end.
            if (outputStream.CanSeek)
                outputStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Export quality violations to excel
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="filePath">File path name</param>
        public void ExportViolationsToExcelFile(QualityResult result, string filePath)
        {
            var workbook = SetupExcelForQualityResult(result);
            // Set after building, so SetupExcelForQualityResult serves both the file and stream
            // exports.
            workbook.FilePath = filePath;
            LibraryFactory.GetExcelReportsGenerator().SaveWorkbook(workbook);
        }

        /// <summary>
        /// Export quality violations to excel stream
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="outputStream">Output stream</param>
        public void ExportViolationsToExcelStream(QualityResult result, Stream outputStream)
        {
            // Rewinds before writing, so the workbook starts at position 0 of a seekable stream.
            if (outputStream.CanSeek)
                outputStream.Seek(0, SeekOrigin.Begin);

            Workbook workbook = SetupExcelForQualityResult(result);

            LibraryFactory.GetExcelReportsGenerator().SaveWorkbook(workbook, outputStream);
        }

        private Workbook SetupExcelForQualityResult(QualityResult result)
        {
            var excel = LibraryFactory.GetExcelReportsGenerator();
            // The workbook name here is replaced by the file path in the file export. The stream
            // export never sets a path.
            var workbook = excel.WorkbookFactory("None.xlsx");
            workbook.CreatedTime = DateTime.Now;
            workbook.Subject = "Quality Results";
            workbook.Title = "Quality Results";

            var sheet1 = excel.AddWorksheet(workbook, "Summary");
            excel.FillFromClassList(sheet1, QualityResultToMetric(result));

            DataTable dataTable = ObjectUtil.DictionaryToDataTable(GetViolationSummary(result), "Violation", "Count");
            var sheet2 = excel.AddWorksheet(workbook, "Violation Summary");
            excel.FillFromDataTable(sheet2, dataTable);

            // Same conditions as the HTML report: the folder sheet needs the option on and more
            // than one folder.
            if (Config.IncludeTopFolderListOnReport &&
                result.TopFoldersFound != null &&
                result.TopFoldersFound.Count > 1)
            {
                var sheet3 = excel.AddWorksheet(workbook, "Top Folders Analyzed");
                var dataTable2 = ObjectUtil.ListToDataTable(result.TopFoldersFound, "Path");
                excel.FillFromDataTable(sheet3, dataTable2);
            }

            //Files analyzed
            if (result.FilesAnalyzedByExtension.Count > 1)
            {
                var sheet3 = excel.AddWorksheet(workbook, "Files Analyzed by Extension");
                DataTable dataTable2 = ObjectUtil.DictionaryToDataTable(
                    result.FilesAnalyzedByExtension, "Extension", "Count");
                excel.FillFromDataTable(sheet3, dataTable2);
            }

            // The violations sheet is always last and is added even when empty.
            var sheet4 = excel.AddWorksheet(workbook, "Quality Violations");
            excel.FillFromClassList(sheet4, result.QualityViolations);
            return workbook;
        }

        /// <summary>
        /// Export quality violations to HTML report
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="templateName">Blue or grid style templates</param>
        /// <param name="filePath">File path name</param>
        public void ExportViolationsToHtmlReportFile(QualityResult result, TemplateName templateName,
            string filePath)
        {
            var reportDefinition = new ReportDefinition();
            reportDefinition.TemplateName = templateName;
            reportDefinition.H1 = "Static Code Analysis";
            reportDefinition.Title = "Static Code Analysis";

            ExportViolationsToHtmlReportFile(result, reportDefinition, filePath);
        }

        /// <summary>
        /// Export quality violations to HTML report
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="reportDefinition">Report definition that has template, title, heading and custom styling</param>
        /// <param name="filePath">File path name</param>
        public void ExportViolationsToHtmlReportFile(QualityResult result, ReportDefinition reportDefinition,
            string filePath)
        {
            var generator = SetupHtmlReportsGeneratorForViolations(result, reportDefinition);
            generator.GenerateToFile(filePath);
        }

        private HtmlReportsGenerator SetupHtmlReportsGeneratorForViolations(QualityResult result,
            ReportDefinition reportDefinition)
        {
            var generator = LibraryFactory.GetHtmlReportsGenerator();
            // The caller's ReportDefinition is reused and changed. TableHeading is reset before
            // each table, and after this call it holds the last heading and the custom columns.
            reportDefinition.TableHeading = "Summary";
            generator.AddTableFromList(QualityResultToMetric(result), reportDefinition);


            var violations = GetViolationSummary(result);
            var list1 = ObjectUtil.DictionaryToListDictionary(violations, "Violation", "Count");
            // The violation summary table is skipped when there are no violations. The summary
            // metrics table is always added.
            if (list1.Count > 0)
            {
                reportDefinition.TableHeading = "Violation Summary";
                generator.AddTableFromListDictionary(list1, reportDefinition);
            }

            // The folder table appears only with more than one top folder. A single folder adds
            // nothing over the scanned path.
            if (Config.IncludeTopFolderListOnReport &&
                result.TopFoldersFound != null &&
                result.TopFoldersFound.Count > 1)
            {
                reportDefinition.TableHeading = "Top Folders Analyzed";
                var list2 = ObjectUtil.ListToListDictionary(result.TopFoldersFound, "Path");
                generator.AddTableFromListDictionary(list2, reportDefinition);
            }

            //Files analyzed
            if (result.FilesAnalyzedByExtension.Count > 1)
            {
                reportDefinition.TableHeading = "Files Analyzed by Extension";
                var list3 = ObjectUtil.DictionaryToListDictionary(result.FilesAnalyzedByExtension, "Extension",
                    "Count");
                generator.AddTableFromListDictionary(list3, reportDefinition);
            }

            reportDefinition.TableHeading = "Quality Violations";
            // Custom columns are set only now, so the summary tables above use default columns.
            reportDefinition.CustomColumns = GetHtmlColumns();
            generator.AddTableFromList(result.QualityViolations, reportDefinition);

            return generator;
        }

        private Dictionary<string, int> GetViolationSummary(QualityResult result)
        {
            var dic = new Dictionary<string, int>();
            // One entry per distinct violation name, in name order. Group keys are distinct, so
            // the dictionary Add below cannot hit a duplicate key.
            foreach (var group in result.QualityViolations.OrderBy(o => o.Violation).GroupBy(o => o.Violation))
            {
                // The label takes its config name and value from the first violation in the group.
                // Example: "LongMethod (MaxLines set to 50)".
                var config = result.QualityViolations.First(o => o.Violation == group.Key).QualityCheck;
                var key = $"{@group.Key} ({config.ConfigName} set to {config.ConfigValue})";
                dic.Add(key, @group.Count());
            }

            return dic;
        }

        /// <summary>
        /// Export quality violations to HTML report
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="templateName">Blue or grid style templates</param>
        /// <param name="outputStream">Output stream</param>
        public void ExportViolationsToHtmlReportStream(QualityResult result, TemplateName templateName,
            Stream outputStream)
        {
            var reportDefinition = new ReportDefinition();
            reportDefinition.TemplateName = templateName;
            reportDefinition.H1 = "Static Code Analysis";
            reportDefinition.Title = "Static Code Analysis";

            ExportViolationsToHtmlReportStream(result, reportDefinition, outputStream);
        }

        /// <summary>
        /// Export quality violations to HTML report
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <param name="reportDefinition">Report definition that has template, title, heading and custom styling</param>
        /// <param name="outputStream">Output stream</param>
        public void ExportViolationsToHtmlReportStream(QualityResult result, ReportDefinition reportDefinition,
            Stream outputStream)
        {
            var generator = SetupHtmlReportsGeneratorForViolations(result, reportDefinition);
            generator.GenerateToStream(outputStream);
        }

        /// <summary>
        /// Property documentation
        /// </summary>
        /// <param name="templateName">HTML report template</param>
        /// <param name="htmlFilePath">Path of HTML report</param>
        public void ExportDocumentation(TemplateName templateName,string htmlFilePath)
        {
            var generator = LibraryFactory.GetHtmlReportsGenerator();
            string template = TemplateFactory.GetTemplate(templateName);
            // Sorted by the comma-joined extension list, then violation. For example, ".cs" sorts
            // before ".cs,.vb".
            List <IQualityCheck> qualityChecks = QualityCheckFactory.GetQualityChecks()
                .OrderBy(o => string.Join(",", o.Extensions.ToArray()))
                .ThenBy(o => o.Violation)
                .ToList();
            
            var list = new List<QualityCheckInfo>();
            foreach (var qualityCheck in qualityChecks)
            {
                list.Add(new QualityCheckInfo()
                {
                    Extensions = string.Join(",", qualityCheck.Extensions.ToArray()),
                    Violation = qualityCheck.Violation,
                    ConfigName = qualityCheck.ConfigName,
                    DefaultMaximumValue = qualityCheck.ConfigValue
                });
            }

            generator.AddTableFromList(list, "Quality Check Options",  template, null);
            generator.GenerateToFile(htmlFilePath);
        }

        #endregion

        #region Method Summary


        /// <summary>
        /// Get the method summary list for all folders 
        /// </summary>
        /// <param name="directories">Directories to search</param>
        /// <returns>Method summaries</returns>
        public List<MethodSummary> GetMethodSummaryForDirectories(List<string> directories)
        {
            var methodSummaries = new ConcurrentBag<MethodSummary>();
            
            //Validate the directory exists
            if (directories == null)
                throw new ArgumentNullException("directories");

            if (directories.Count == 0)
                throw new ArgumentException("No directories were passed in");

            foreach (var directoryPath in directories)
            {
                if (!Directory.Exists(directoryPath))
                    throw new DirectoryNotFoundException("Directory does not exist: " + directoryPath);
            }

            var fileSearch = LibraryFactory.GetFileSearchLogic();

            //Setup the options for the file search 
            var searchParms = new SearchParms(true);
            searchParms.IncludeSubfolders = true;
            searchParms.DirectoriesToExclude = Config.DirectoriesToExclude;
            searchParms.FilesToExclude = Config.FilesToExclude;
            foreach (var directoryPath in directories)
                searchParms.DirectoriesToSearch.Add(directoryPath);
            searchParms.SearchExpressionType = SearchExpressionType.FilesOnly;
            searchParms.MaxSearchResults = int.MaxValue;
            searchParms.FilesToInclude = Config.ValidExtensions;

            Parallel.ForEach(fileSearch.SearchFiles(searchParms), file =>
            {
                foreach (var methodSummary in GetMethodSummaryForFile(file))
                {
                    methodSummaries.Add(methodSummary);
                }
            });

            // ConcurrentBag gives no order, so sorting makes output repeatable across runs.
            return SortMethodSummaries(methodSummaries.ToList());
        }


        /// <summary>
        /// Get the method summary list for all files in a folder
        /// </summary>
        /// <param name="directoryPath">Folder to analyze</param>
        /// <returns>Method summaries</returns>
        public List<MethodSummary> GetMethodSummaryForDirectory(string directoryPath)
        {
            var methodSummaries = new ConcurrentBag<MethodSummary>();

            var fileSearch = LibraryFactory.GetFileSearchLogic();

            //Setup the options for the file search 
            var searchParms = new SearchParms(true);
            searchParms.IncludeSubfolders = true;
            searchParms.DirectoriesToExclude = Config.DirectoriesToExclude;
            searchParms.FilesToExclude = Config.FilesToExclude;
            searchParms.DirectoriesToSearch.Add(directoryPath);
            searchParms.SearchExpressionType = SearchExpressionType.FilesOnly;
            searchParms.MaxSearchResults = int.MaxValue;
            searchParms.FilesToInclude = Config.ValidExtensions;

            Parallel.ForEach(fileSearch.SearchFiles(searchParms), file =>
            {
                foreach (var methodSummary in GetMethodSummaryForFile(file))
                {
                    methodSummaries.Add(methodSummary);
                }
            });

            // ConcurrentBag gives no order, so sorting makes output repeatable across runs.
            return SortMethodSummaries(methodSummaries.ToList());
        }

        /// <summary>
        /// Get the method summary list for a file 
        /// </summary>
        /// <param name="filePath">File to analyze</param>
        public List<MethodSummary> GetMethodSummaryForFile(string filePath)
        {
            var methodSummaries = new List<MethodSummary>();

            // The language is picked from the file's extension. Setting FilePath supplies the file
            // whose methods are read.
            var language = LanguageFactory.GetLanguageForExtension(filePath);
            language.FilePath = filePath;

            var methods = language.GetMethods();
            foreach (var method in methods)
            {
                var methodSummary = new MethodSummary()
                {
                    Directory = language.Directory,
                    File = language.File,
                    MethodSignature = method.Signature,
                    BodyLineCount = method.BodyLineCount
                };
                methodSummaries.Add(methodSummary);
            }

            // Sorted here too, so single-file output matches the directory ordering.
            return SortMethodSummaries(methodSummaries);
        }
        #endregion

        #region Method Summary Export

        /// <summary>
        /// Export method summaries to excel
        /// </summary>
        /// <param name="summaryList">Method summaries</param>
        /// <param name="filePath">File path name</param>
        public void ExportMethodSummaryToExcelFile(List<MethodSummary> summaryList, string filePath)
        {
            var workbook = SetupExcelForMethodSummary(summaryList);
            workbook.FilePath = filePath;
            LibraryFactory.GetExcelReportsGenerator().SaveWorkbook(workbook);
        }

        /// <summary>
        /// Export method summaries to excel stream
        /// </summary>
        /// <param name="summaryList">Method summaries</param>
        /// <param name="outputStream">Output stream</param>
        public void ExportMethodSummaryToExcelStream(List<MethodSummary> summaryList, Stream outputStream)
        {
            if (outputStream.CanSeek)
                outputStream.Seek(0, SeekOrigin.Begin);

            Workbook workbook = SetupExcelForMethodSummary(summaryList);

            LibraryFactory.GetExcelReportsGenerator().SaveWorkbook(workbook, outputStream);
        }

        private Workbook SetupExcelForMethodSummary(List<MethodSummary> summaryList)
        {
            var excel = LibraryFactory.GetExcelReportsGenerator();
            var workbook = excel.WorkbookFactory("None.xlsx");
            workbook.CreatedTime = DateTime.Now;
            workbook.Subject = "Method Summary";
            workbook.Title = "Method Summary";

            var sheet1 = excel.AddWorksheet(workbook, "Method Summary");
            excel.FillFromClassList(sheet1, summaryList);
            return workbook;
        }

        /// <summary>
        /// Export method summary to a CSV file
        /// </summary>
        /// <param name="summaryList">Method summaries</param>
        /// <param name="filePath">File path name</param>
        public void ExportMethodSummaryToCsvFile(List<MethodSummary> summaryList, string filePath)
        {
            LibraryFactory.GetCsvWriter().ClassListToCsvFile(summaryList, filePath);
        }

        /// <summary>
        /// Export method summaries to CSV string
        /// <param name="summaryList">Method summaries</param>
        /// </summary>
        /// <returns>CSV string</returns>
        public string ExportMethodSummaryToCsvString(List<MethodSummary> summaryList)
        {
            return LibraryFactory.GetCsvWriter().ClassListToCsvString(summaryList);
        }

        /// <summary>
        /// Export method summaries to CSV stream
        /// <param name="summaryList">Method summaries</param>
        /// <param name="outputStream">Output stream</param>
        /// </summary>
        public void ExportMethodSummaryToCsvStream(List<MethodSummary> summaryList, Stream outputStream)
        {
            var csv = LibraryFactory.GetCsvWriter().ClassListToCsvString(summaryList);
            var sw = new StreamWriter(outputStream, Encoding.UTF8);
            sw.WriteLine(csv);
            sw.Flush();

            // Same rewind as the violation CSV stream, so the stream can be read from the start.
            if (outputStream.CanSeek)
                outputStream.Seek(0, SeekOrigin.Begin);
        }


        /// <summary>
        /// Export method summaries to HTML report
        /// </summary>
        /// <param name="summaryList">Method summaries</param>
        /// <param name="templateName">Blue or grid style templates</param>
        /// <param name="filePath">File path name</param>
        public void ExportMethodSummaryToHtmlReportFile(List<MethodSummary> summaryList,
            TemplateName templateName, string filePath)
        {
            var reportDefinition = new ReportDefinition();
            reportDefinition.TemplateName = templateName;
            reportDefinition.H1 = "Static Code Analysis";
            reportDefinition.Title = "Static Code Analysis";

            ExportMethodSummaryToHtmlReportFile(summaryList, reportDefinition, filePath);
        }

        /// <summary>
        /// Export method summaries to HTML report
        /// </summary>
        /// <param name="summaryList">Method summaries</param>
        /// <param name="reportDefinition">Report definition that has template, title, heading and custom styling</param>
        /// <param name="filePath">File path name</param>
        public void ExportMethodSummaryToHtmlReportFile(List<MethodSummary> summaryList,
            ReportDefinition reportDefinition, string filePath)
        {
            var generator = SetupHtmlReportsGeneratorForMethodSummary(summaryList, reportDefinition);
            generator.GenerateToFile(filePath);
        }

        private HtmlReportsGenerator SetupHtmlReportsGeneratorForMethodSummary(List<MethodSummary> summaryList,
            ReportDefinition reportDefinition)
        {
            var generator = LibraryFactory.GetHtmlReportsGenerator();
            reportDefinition.TableHeading = "Method Summary";
            generator.AddTableFromList(summaryList, reportDefinition);

            return generator;
        }

        /// <summary>
        /// Export method summaries to HTML report
        /// </summary>
        /// <param name="summaryList">Method summaries</param>
        /// <param name="templateName">Blue or grid style templates</param>
        /// <param name="outputStream">Output stream</param>
        public void ExportMethodSummaryToHtmlReportStream(List<MethodSummary> summaryList,
            TemplateName templateName, Stream outputStream)
        {
            var reportDefinition = new ReportDefinition();
            reportDefinition.TemplateName = templateName;
            reportDefinition.H1 = "Method Summary";
            reportDefinition.Title = "Method Summary";

            ExportMethodSummaryToHtmlReportStream(summaryList, reportDefinition, outputStream);
        }

        /// <summary>
        /// Export method summaries to HTML report
        /// </summary>
        /// <param name="summaryList">Method summaries</param>
        /// <param name="reportDefinition">Report definition that has template, title, heading and custom styling</param>
        /// <param name="outputStream">Output stream</param>
        public void ExportMethodSummaryToHtmlReportStream(List<MethodSummary> summaryList,
            ReportDefinition reportDefinition, Stream outputStream)
        {
            var generator = SetupHtmlReportsGeneratorForMethodSummary(summaryList, reportDefinition);
            generator.GenerateToStream(outputStream);
        }


        #endregion

        #region Private methods

        private List<MethodSummary> SortMethodSummaries(IList<MethodSummary> methodSummaries)
        {
            // Ordered by directory, then file, then signature, so methods of one file stay
            // together.
            return methodSummaries
                .OrderBy(o => o.Directory)
                .ThenBy(o => o.File)
                .ThenBy(o => o.MethodSignature)
                .ToList();
        }

        /// <summary>
        /// Turn the result into a class list for easy export to other mediums
        /// </summary>
        /// <param name="result">Quality result</param>
        /// <returns>List of metrics</returns>
        private List<Metric> QualityResultToMetric(QualityResult result)
        {
            var list = new List<Metric>();

            // Dates are formatted with the configured culture, so report text follows Config, not
            // the thread culture.
            list.Add(new Metric {Name = "Analysis Start Date Time",
                Value = result.AnalysisStartDateTime.ToString(Config.DefaultCultureInfo)});
            
            list.Add(new Metric
                {Name = "Analysis End Date Time", Value = result.AnalysisEndDateTime.ToString(Config.DefaultCultureInfo)});
            list.Add(new Metric {Name = "Time Elapsed", Value = result.TimeElapsed});

            list.Add(new Metric {Name = "Extensions Analzyed", Value = string.Join(",",Config.ValidExtensions)});

            list.Add(new Metric
                {Name = "Number of Files", Value = result.NumberOfFiles.ToString("N0", Config.DefaultCultureInfo)});
            list.Add(new Metric
            {
                Name = "Total Lines Analyzed with Comments and Blank Lines",
                Value = result.TotalLinesAnalyzedWithCommentsAndBlankLines.ToString("N0", Config.DefaultCultureInfo)
            });
            list.Add(new Metric
                {Name = "Total Lines of Code", Value = result.TotalLinesOfCode.ToString("N0", Config.DefaultCultureInfo)});
            list.Add(new Metric
            {
                Name = "Average Lines of Code Per File",
                Value = result.AverageLinesOfCodePerFile.ToString("##.000", Config.DefaultCultureInfo)
            });

            list.Add(new Metric
                {Name = "Methods Analyzed", Value = result.MethodsAnalyzed.ToString("N0", Config.DefaultCultureInfo)});
            list.Add(new Metric
            {
                Name = "Average Methods Per File",
                Value = result.AverageMethodsPerFile.ToString("##.000", Config.DefaultCultureInfo)
            });
            list.Add(new Metric
            {
                Name = "Average Lines of Code Per Method",
                Value = result.AverageLinesOfCodePerMethod.ToString("##.000", Config.DefaultCultureInfo)
            });
            list.Add(new Metric
            {
                Name = "Average Number of Parameters Per Method",
                Value = result.AverageNumberOfParametersPerMethod.ToString("##.000", Config.DefaultCultureInfo)
            });

            list.Add(new Metric
            {
                Name = "Average Cyclomatic Complexity Per Method",
                Value = result.AverageCyclomaticComplexityPerMethod.ToString("##.000", Config.DefaultCultureInfo)
            });

            list.Add(new Metric
            {
                Name = "Average Nesting Per Method",
                Value = result.AverageNestingPerMethod.ToString("##.000", Config.DefaultCultureInfo)
            });

            // Added only when folder listing is on. The count may be 0 if the root had no
            // subfolders.
            if (Config.IncludeTopFolderListOnReport && result.TopFoldersFound != null)
            {
                list.Add(new Metric
                {
                    Name = "Total Top Folders Found",
                    Value = result.TopFoldersFound.Count.ToString("N0", Config.DefaultCultureInfo)
                });
            }

            list.Add(new Metric
            {
                Name = "Total Quality Violations Found",
                Value = result.TotalQualityViolations.ToString("N0", Config.DefaultCultureInfo)
            });
            list.Add(new Metric
            {
                Name = "Average Quality Violations Per File",
                Value = result.AverageQualityViolationsPerFile.ToString("##.000", Config.DefaultCultureInfo)
            });
            list.Add(new Metric
            {
                Name = "Largest Lines of Code for One File",
                Value = result.LargestLinesOfCode.ToString("N0", Config.DefaultCultureInfo)
            });
            list.Add(new Metric {Name = "Largest Lines of Code File", Value = result.LargestFileForTotalLinesOfCode});
            list.Add(new Metric
            {
                Name = "Highest Cyclomatic Complexity in a File",
                Value = result.HighestComplexity.ToString("N0", Config.DefaultCultureInfo)
            });
            list.Add(new Metric {Name = "Most Complex File", Value = result.MostComplexFile});

            return list;
        }


        /// <summary>
        /// Sort quality violations by directory, file name, and violation
        /// </summary>
        /// <param name="qualityViolations">Violations</param>
        /// <returns>Sorted violations</returns>
        private List<QualityViolation> SortQualityViolations(List<QualityViolation> qualityViolations)
        {
            // The order is directory, file, then violation name. Line number is not part of the
            // order.
            return qualityViolations
                .OrderBy(o => o.Directory)
                .ThenBy(o => o.File)
                .ThenBy(o => o.Violation)
                .ToList();
        }

        /// <summary>
        /// Get quality violations for a file matching the extension
        /// </summary>
        /// <param name="filePath">File to analyze</param>
        /// <param name="result">Quality result object</param>
        /// <param name="baselineViolations">Baseline violations</param>
        private void GetQualityViolationsForFile(string filePath, QualityResult result,
            List<QualityViolation> baselineViolations = null)
        {
            //Load the language
            var language = LanguageFactory.GetLanguageForExtension(filePath);
            language.FilePath = filePath;

            // These totals are added before any check runs, so a file counts toward size and
            // method metrics even if it yields no violations.
            result.FilesAnalyzedInternal.Add(filePath);
            result.AddToTotalLinesAnalyzedWithCommentsAndBlankLines(language.OriginalLineCount);
            result.AddToTotalLinesOfCode(filePath,language.ContentLineCount);
            result.AddTotalLinesInMethods(language.TotalMethodLineCount);
            result.AddToMethodsAnalyzed(language.TotalMethods);
            result.AddToTotalNumberOfParameters(language.TotalParameterCount);
            result.AddToTotalNesting(language.TotalNesting);

            // The extension is lower-cased before matching, so "Foo.CS" is compared as ".cs". A
            // "*" entry in a check's Extensions applies it to every file.
            var fileExtension = Path.GetExtension(filePath).ToLower();
            // Runs inside the per-file Parallel.ForEach of the directory scans, so checks run in
            // parallel both across files and within one file. The shared result gets Add calls
            // from many threads at once.
            Parallel.ForEach(Config.QualityChecks, qualityCheck =>
            {
                //Make sure the check applies to the file we are analyzing
                if (qualityCheck.Extensions.Contains("*") || qualityCheck.Extensions.Contains(fileExtension))
                {
                    //-1 means the check is disabled
                    if (qualityCheck.ConfigValue >= 0)
                    {
                        foreach (QualityViolation qualityViolation in qualityCheck.PerformQualityCheck(language))
                        {
                            if (qualityViolation.IsCyclomaticComplexity)
                            {
                                // Only violations flagged as cyclomatic complexity feed the
                                // highest-complexity tracking, with the file, method and measured
                                // value.
                                result.CalcHighestMethodComplexity(filePath, qualityViolation.Method, qualityViolation.Value);
                            }

                            result.QualityViolationsInternal.Add(qualityViolation);
                        }
                    }
                }
                
            });

            // Added once per file, after all checks for the file have finished, rather than per
            // violation.
            result.AddToTotalCyclomaticComplexity(language.TotalCyclomaticComplexity);
                        
        }

        /// <summary>
        /// Remove any baseline violations
        /// </summary>
        /// <param name="violations">Violations for a scan</param>
        /// <param name="baseLineViolations">Violations that should not be reported</param>
        /// <returns>Filtered violations</returns>
        private List<QualityViolation> FilterBaselineViolations(List<QualityViolation> violations,
            List<QualityViolation> baseLineViolations)
        {
            // A null baseline returns the same list untouched. An empty baseline builds an empty
            // set and removes nothing.
            if (baseLineViolations == null)
                return violations;

            // A baseline is matched only on the Combined key, so one baseline entry suppresses
            // every scan violation with the same key. Duplicate baseline entries collapse into
            // one.
            var hash = new HashSet<string>();
            foreach (var violation in baseLineViolations)
            {
                hash.Add(violation.Combined);
            }

            // Walks backwards so RemoveAt does not shift unvisited items. Removing index 3 of 5
            // leaves indexes 0 to 2 still to check, all unchanged.
            for (int i = violations.Count-1; i >= 0; i--)
            {
                // The list passed in is filtered in place and the same instance is returned.
                if (hash.Contains(violations[i].Combined))
                    violations.RemoveAt(i);
            }

            return violations;
        }
      

        /// <summary>
        /// Get the default columns for an HTML violation report
        /// </summary>
        /// <returns>List of HTML columns</returns>
        private List<HtmlColumn> GetHtmlColumns()
        {
            var list = new List<HtmlColumn>();
            list.Add(new HtmlColumn("Directory", "Directory", String.Empty, true));
            list.Add(new HtmlColumn("Violation", "Violation", String.Empty, false));
            list.Add(new HtmlColumn("File", "File", String.Empty, false));
            list.Add(new HtmlColumn("MethodSignature", "Method Signature", String.Empty, false));
            list.Add(new HtmlColumn("LineNumber", "Line Number", String.Empty, false));
            list.Add(new HtmlColumn("Message", "Message", String.Empty, false));

            return list;
        }

        #endregion
    }
}
