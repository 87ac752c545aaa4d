/*
 * Generates NUnit test source text for the classes found in C# or VB source by filling a template.
 * Input paths are expanded into source files, and each file is parsed by CSharpParser or
 * VBDotNetParser into ClassInfo objects. Each class then gets one output text built by replacing
 * template marks. The file-based GenerateTests keeps its work in instance lists that it clears at
 * the start, so one instance runs one generation at a time and afterwards holds that run's state.
 * Property and method test blocks are cut from the template and repeated once per member. They
 * either replace the block in a new text or are inserted into the matching region of an existing
 * test file when overwriting is off. Results are written to the output directory after any
 * existing file is copied to a Backup subfolder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using KellermanSoftware.Common;
using System.Xml.Linq;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Primary access point of the library
    /// This class generates NUnit tests for a project or file
    /// </summary>
    public class TestGenerator
    {
        #region Member Variables
        /// <summary>
        /// When true, GenerateTests processes at most the first 20 source files and reports that
        /// the rest were not handled.
        /// </summary>
        private readonly bool _isTrialMode;
        /// <summary>
        /// Chooses where progress and messages go: true writes them to the console, false adds them
        /// to the returned GenerationResult.
        /// </summary>
        private readonly bool _isConsoleMode;
        /// <summary>
        /// Placed before the class name in output file names, except for fixture templates, which
        /// ignore it; an empty prefix simply adds nothing.
        /// </summary>
        private readonly string _filePrefix;
        /// <summary>
        /// Placed after the class name and any source-file part, before a collision number, e.g. an
        /// empty prefix and suffix "Test" give "CustomerTest" for class Customer.
        /// </summary>
        private readonly string _fileSuffix;
        /// <summary>
        /// Joined with the camel or pascal class name to fill the class variable mark, e.g. "_"
        /// with Casing.Camel and a CamelName of "customer" gives "_customer".
        /// </summary>
        private readonly string _classVariablePrefix;
        private readonly Casing _classVariableCasing;
        /// <summary>
        /// When true, each parser is offered the generated test file names and may add a project
        /// file to the output.
        /// </summary>
        private readonly bool _generateProject;
        /// <summary>
        /// When false, an existing output file is merged: tests are inserted only for members that
        /// have none yet, and the rest of the file is kept.
        /// </summary>
        private readonly bool _overwriteFiles;
        /// <summary>
        /// Pairs an output file name, relative to the output directory, with its full text; test
        /// files come first in class order, then project files, and they are written in this order.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _generatedSources = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Names, without folders, of source files in which the parser found no classes; they are
        /// reported together as one message after generation.
        /// </summary>
        private readonly List<string> _skippedInputFiles = new List<string>();
        /// <summary>
        /// Order matters: index 0 is the C# parser and index 1 the VB parser, and the text overload
        /// of GenerateTests picks one by position.
        /// </summary>
        private readonly List<BaseParser> _parsers = new List<BaseParser>();
        /// <summary>
        /// Every class from every processed file, in processing order; the output file name list is
        /// built parallel to it, so position i in both refers to the same class.
        /// </summary>
        private readonly List<ClassInfo> _allClasses = new List<ClassInfo>();
        /// <summary>
        /// Either the loaded template's file name or, in the text overload, just a source extension
        /// or null; it decides the output extension, the "Fixture" naming scheme and whether region
        /// lines are emitted.
        /// </summary>
        private string _templateFileName;
        /// <summary>
        /// The full template text including its help block; the help block is cut out again for
        /// every class before generation.
        /// </summary>
        private string _templateText;
        #endregion
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isTrialMode">Determines if the trial version code is called or not</param>
        /// <param name="isConsoleMode">Determines if output is sent to the console or not</param>
        /// <param name="filePrefix">The file prefix of the final file name</param>
        /// <param name="fileSuffix">The file suffix of the final file name. Typically "Test"</param>
        /// <param name="classVariablePrefix">The prefix applied to the class variable. Typically "_" or "m_"</param>
        /// <param name="classVariableCasing">Casing of the class variable. For example "_test" or "_Test"</param>
        /// <param name="generateProject">True if a Visual Studio project is generated otherwise false</param>    
        /// <param name="processInternalMethods">True if "internal" methods are processed, otherwise false</param>
        /// <param name="processProtectedMethods">True if "proected" methods are processed, otherwise false</param>
        /// <param name="processPrivateMethods">True if "private" methods are processed, otherwise false</param>
        /// <param name="overwriteFiles">True if output files should be overwritten, false otherwise</param>

        public TestGenerator(bool isTrialMode, bool isConsoleMode, string filePrefix, string fileSuffix, string classVariablePrefix,
            Casing classVariableCasing, bool generateProject, bool processInternalMethods, bool processProtectedMethods,
            bool processPrivateMethods, bool overwriteFiles)
        {
            _isTrialMode = isTrialMode;
            _isConsoleMode = isConsoleMode;
            _filePrefix = filePrefix;
            _fileSuffix = fileSuffix;
            _classVariablePrefix = classVariablePrefix;
            _classVariableCasing = classVariableCasing;
            _generateProject = generateProject;

            // Both parsers get the same visibility flags, so internal, protected and private
            // members are filtered the same way for either language; the add order fixes the
            // indexes used elsewhere.
            _parsers.Add(new CSharpParser(processInternalMethods, processProtectedMethods, processPrivateMethods));
            _parsers.Add(new VBDotNetParser(processInternalMethods, processProtectedMethods, processPrivateMethods));
            _overwriteFiles = overwriteFiles;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Gets source files from the passed input files, which can be project or file name     
        /// </summary>
        /// <returns>A list of source files</returns>
        public List<string> GetSourceFiles(IEnumerable<string> inputFiles)
        {
            var sourceFiles = new List<string>();

            //Process all project and source files
            foreach (string currentFile in inputFiles)
            {
                // Project files are checked before source files; a project is expanded into the
                // source files its parser lists, keeping input order, and repeated entries are not
                // removed.
                if (CheckIsProjectFile(currentFile))
                {
                    BaseParser projectParser = GetParserForProjectFile(currentFile);
                    foreach (string sp in projectParser.GetSourceFiles(currentFile))
                        sourceFiles.Add(sp);
                }
                else if (CheckIsSourceFile(currentFile))
                    sourceFiles.Add(currentFile);
                else
                {
                    // Any other extension ends the whole call, so no partial list is returned;
                    // extensions are matched by exact, case-sensitive string comparison.
                    throw new ApplicationException(string.Concat("Unrecognized input file extension - ", currentFile));
                }
            }

            return sourceFiles;
        }

        /// <summary>
        /// Generates the tests
        /// </summary>
        /// <param name="sourceFiles">Input files to use as the basis of the tests</param>
        /// <param name="templateFile">Template file</param>
        /// <param name="outputDirectory">Where to put the resulting files</param>
        /// <param name="fileProcessedAction">Optional callback action</param>
        public GenerationResult GenerateTests(IEnumerable<string> sourceFiles, string templateFile, string outputDirectory, Action fileProcessedAction = null)
        {
            // The result collects the written file paths plus any information and warning
            // messages; in console mode messages are printed instead.
            var result = new GenerationResult();

            //Load the template
            LoadTemplate(templateFile);

            // These lists still hold the previous run's data, so they are reset before parsing;
            // otherwise a second call on the same instance would generate and write the old
            // classes again.
            _generatedSources.Clear();
            _skippedInputFiles.Clear();
            _allClasses.Clear();

            // Counts files already processed; the check runs before processing, so in trial mode
            // files 0 to 19 are handled and the 21st ends the loop without being parsed or passed
            // to the callback.
            int fileIndex = 0;

            //Get all the items
            foreach (string file in sourceFiles)
            {
                //The trial version is limited to 20 files
                if (_isTrialMode && fileIndex == 20)
                {
                    string trialMessage = "The trial version only processes the first 20 files.";
                    if (_isConsoleMode)
                        Console.WriteLine(trialMessage);
                    else
                        result.AddMessage(new GenerationMessage(MessageType.Information, "Trial Version", trialMessage));
                    break;
                }

                // Parsing only collects classes; no text is generated until all files are read,
                // because an output name depends on whether other files hold a class with the same
                // name.
                ProcessSourceFile(file);

                fileIndex++;

                // Called once per parsed file, after its classes have been collected, which allows
                // progress reporting.
                fileProcessedAction?.Invoke();
            }

            // Order matters: the test texts are generated first so GenerateProjectFiles can list
            // their names, and skipped files are reported before anything is written.
            GenerateTests(outputDirectory);
            if (_generateProject)
                GenerateProjectFiles();
            ProcessSkippedInputFiles(result);

            // Any failure while backing up or writing, including a missing output directory,
            // becomes one ApplicationException naming the directory; files written before the
            // failure stay on disk and the original exception is not attached.
            try
            {
                foreach (var item in _generatedSources)
                {
                    string thisFile = Path.Combine(outputDirectory, item.Key);
                    // The backup keeps the same relative name under a Backup subfolder, e.g.
                    // CustomerTest.cs is copied to Backup\CustomerTest.cs, replacing any earlier
                    // backup there.
                    string backupFile = Path.Combine(outputDirectory, Path.Combine("Backup", item.Key));

                    //Keep a copy of a previously generated file
                    if (File.Exists(thisFile))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(backupFile));
                        File.Copy(thisFile, backupFile, true);
                    }

                    // The file is always rewritten here; when _overwriteFiles is false its text
                    // was already built from the existing file's content, so earlier tests are
                    // kept.
                    File.WriteAllText(thisFile, item.Value);
                    result.AddResultFile(thisFile);
                }
            }
            catch
            {
                string errorMessage = string.Format("Could not write the files to the output directory {0}", outputDirectory);
                throw new ApplicationException(errorMessage);
            }
            return result;
        }

        /// <summary>
        /// Generate test code from text
        /// </summary>
        /// <param name="sourceText">Source code</param>
        /// <param name="templateText">Template code</param>
        /// <param name="assemblyName">Optional assembly name for reflection</param>
        /// <param name="isCSharp">True if the source is Csharp otherwise false. If false it is VBDotNet.</param>
        /// <param name="outputFileName">Optional, output file name</param>
        /// <param name="generateRegions">Generate code regions to control text insert</param>
        /// <returns></returns>
        public IEnumerable<string> GenerateTests(string sourceText, string templateText, bool isCSharp, string assemblyName = null,
            string outputFileName = null, bool generateRegions = true)
        {
            var output = new List<string>();

            // Replaces the stored template; a later file-based call loads its own template again
            // through LoadTemplate.
            _templateText = templateText;

            // Chooses by position in _parsers: 0 for C#, 1 for VB.
            BaseParser parser = _parsers[isCSharp ? 0 : 1];
            // Using the parser's own source extension as the template name makes Path.GetExtension
            // equal SourceExtension later, so region lines are written; null yields a null
            // extension and suppresses them.
            _templateFileName = generateRegions ? parser.SourceExtension : null;

            // Classes are parsed from the given text, with the optional assembly name; they are
            // not added to _allClasses.
            List<ClassInfo> classes = parser.GetClasses(sourceText, assemblyName);
            // The help block between the language's begin and end help marks is cut once and the
            // result is reused for every class.
            string originalText = _templateText.CutMid(parser.SingleLineComment + TemplateConstants.BeginHelp,
                                                       parser.SingleLineComment + TemplateConstants.EndHelp);

            foreach (ClassInfo currentClass in classes)
            {
                // A null output directory means no existing file is ever merged, so each class
                // gets a fresh text; one string is returned per class in parse order.
                string resultForClass = GenerateOutputText(originalText, parser, currentClass, outputFileName, null);
                output.Add(resultForClass);
            }

            return output;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Processes a single source file before generating the tests
        /// </summary>
        /// <param name="sourceFile">Source file</param>
        private void ProcessSourceFile(string sourceFile)
        {
            if (_isConsoleMode)
                Console.WriteLine("Processing {0}", sourceFile);

            // The parser is chosen by file extension; a file whose extension matches no parser
            // makes Single throw.
            BaseParser parser = GetParserForSourceFile(sourceFile);
            List<ClassInfo> classesInSourceFile = parser.GetClasses(sourceFile);

            //Didn't find any classes - add this to the skipped file list and move on
            if (classesInSourceFile.Count == 0)
            {
                // Only the file name is kept for the report, so files with the same name in
                // different folders appear alike.
                _skippedInputFiles.Add(Path.GetFileName(sourceFile));
                return;
            }

            _allClasses.AddRange(classesInSourceFile);
        }

        /// <summary>
        /// Loads the template into memory for processing
        /// </summary>
        /// <param name="templateFile">Template file name</param>
        private void LoadTemplate(string templateFile)
        {
            try
            {
                // The name is stored before the read, so it changes even if reading fails; any
                // read failure becomes an ApplicationException naming the template path.
                _templateFileName = Path.GetFileName(templateFile);
                // Read as UTF-8; the whole template stays in memory for the run.
                _templateText = File.ReadAllText(templateFile, Encoding.UTF8);
            }
            catch
            {
                throw new ApplicationException(string.Format("Could not find the template file {0}. Reinstall the NUnit Test Generator as the templates may have been deleted.", templateFile));
            }
        }

        /// <summary>
        /// Determines if this file is a project file
        /// </summary>
        /// <returns>True if the file represents a project file of one of the parsers</returns>
        private bool CheckIsProjectFile(string file)
        {
            string extension = Path.GetExtension(file);
            // True when any parser's ProjectExtension equals the extension exactly, case included.
            return _parsers.Any(x => x.ProjectExtension == extension);
        }

        /// <summary>
        /// Determines if this file is a source file
        /// </summary>
        /// <returns>True if the file represents a source file of one of the parsers</returns>
        private bool CheckIsSourceFile(string file)
        {
            string extension = Path.GetExtension(file);
            // True when any parser's SourceExtension equals the extension exactly, case included.
            return _parsers.Any(x => x.SourceExtension == extension);
        }


        /// <summary>
        /// Gets the CSharpParser or VBDotNetParser for a project file
        /// </summary>
        /// <param name="projectFile">Project file</param>
        /// <returns>Appropriate parser for the projectFile</returns>
        private BaseParser GetParserForProjectFile(string projectFile)
        {
            var extension = Path.GetExtension(projectFile);
            // Single requires exactly one parser with this project extension and throws otherwise;
            // GetSourceFiles confirms a match first with CheckIsProjectFile.
            return _parsers.Where(x => x.ProjectExtension == extension).Single();

        }

        /// <summary>
        /// Gets the CSharpParser or VBDotNetParser for a source file
        /// </summary>
        /// <param name="sourceFile">Source file (Example: MyFile.cs)</param>
        /// <returns>Appropriate parser for the sourceFile</returns>
        private BaseParser GetParserForSourceFile(string sourceFile)
        {
            var extension = Path.GetExtension(sourceFile);
            // Same rule as for project files, matched on SourceExtension; used for input files and
            // again for each class's SourceFile during generation.
            return _parsers.Where(x => x.SourceExtension == extension).Single();
        }

        /// <summary>
        /// Creates all the output file names needed
        /// </summary>
        private List<string> CreateOutputFileNames()
        {
            var outputFileNames = new List<string>();

            // Produces one name per class in _allClasses order; GenerateTests relies on this to
            // pair name i with class i.
            for (int i = 0; i < _allClasses.Count; i++)
            {
                ClassInfo currentClass = _allClasses[i];

                // Duplicates are other ClassInfo objects with the same ClassName; ReferenceEquals
                // excludes the current object, so a class counts as unique when no other entry
                // shares its name.
                var classesWithDuplicateNames = _allClasses.Where(c => c.ClassName == currentClass.ClassName && !ReferenceEquals(c, currentClass));
                if (!classesWithDuplicateNames.Any())
                {
                    // A unique class name gives the plain form: prefix, class name, suffix and
                    // extension.
                    outputFileNames.Add(GetOutputFileName(currentClass.ClassName));
                    continue;
                }

                //Name collision - so we have to figure out a different name
                string outputFileName;
                var classesWithDuplicateSourceNames = classesWithDuplicateNames.Where(c => c.SourceFile == currentClass.SourceFile);
                // When a class of the same name sits in the same source file, a number is added
                // and raised until the name is new to the list, e.g. two Customer classes in
                // Orders.cs with suffix Test become Customer_OrdersTest1 and Customer_OrdersTest2.
                if (classesWithDuplicateSourceNames.Any())
                {
                    //Same source file, number the files until the name is unique
                    int attempt = 1;
                    do
                    {
                        outputFileName = GetOutputFileName(currentClass.ClassName, currentClass.SourceFile, attempt++);
                    }
                    while (outputFileNames.Contains(outputFileName));
                }
                else
                    outputFileName = GetOutputFileName(currentClass.ClassName, currentClass.SourceFile);

                outputFileNames.Add(outputFileName);
            }
            return outputFileNames;
        }

        /// <summary>
        /// Gets the output file name for a class
        /// </summary>
        /// <param name="className">Class name</param>
        /// <param name="sourceFileName">Optional source file name, used for name collisions</param>
        /// <param name="fileNameIndex">Optional index, used for name collisions in the same source file</param>
        private string GetOutputFileName(string className, string sourceFileName = null, int fileNameIndex = 0)
        {
            string fileName;
            string extension;

            // A template name containing "Fixture" yields "Fixture" plus the class name and the
            // template's extension; prefix, suffix, source part and number are not used.
            if (_templateFileName.Contains("Fixture"))
            {
                fileName = "Fixture" + className;
                extension = Path.GetExtension(_templateFileName);
            }
            else if (_templateFileName.EndsWith(".txt"))
            {
                fileName = GetOutputFileNameWithoutExtension(className, sourceFileName, fileNameIndex);
                extension = ".cs";
            }
            else
            {
                fileName = GetOutputFileNameWithoutExtension(className, sourceFileName, fileNameIndex);
                extension = Path.GetExtension(_templateFileName);
            }

            return fileName + extension;
        }

        /// <summary>
        /// Gets the output file name without the extension
        /// </summary>
        private string GetOutputFileNameWithoutExtension(string className, string sourceFileName, int fileNameIndex)
        {
            // The source part is an underscore plus the source file name without folder or
            // extension; a null or empty source name leaves it out.
            string sourceFilePart = string.IsNullOrEmpty(sourceFileName)
                ? null
                : string.Format("_{0}", Path.GetFileNameWithoutExtension(sourceFileName));

            // Index 0 means no number, so only collision names carry one.
            string indexPart = fileNameIndex != 0 ? fileNameIndex.ToString() : null;

            // Parts are joined as prefix, class, source part, suffix, number, e.g. "", Customer,
            // _Orders, Test, 2 gives Customer_OrdersTest2, and the result goes through
            // FileUtil.FilterFileName.
            return FileUtil.FilterFileName(string.Format("{0}{1}{2}{3}{4}", _filePrefix, className, sourceFilePart, _fileSuffix, indexPart));
        }

        /// <summary>
        /// Generate NUnit tests after parsing all classes
        /// </summary>
        /// <param name="outputDirectory">Location of the generated tests (the project directory)</param>
        private void GenerateTests(string outputDirectory)
        {
            // All names are computed before any text, since each name depends on every other
            // class.
            List<string> outputFileNames = CreateOutputFileNames();

            for (int i = 0; i < outputFileNames.Count; i++)
            {   //Which parser
                // Each class uses the parser of its own source file, so one run can mix C# and VB
                // classes while sharing one template text.
                var parser = GetParserForSourceFile(_allClasses[i].SourceFile);

                //Remove the help text
                string originalText = _templateText.CutMid(parser.SingleLineComment + TemplateConstants.BeginHelp,
                    parser.SingleLineComment + TemplateConstants.EndHelp);

                // The output directory is passed so an existing file with this name can be merged
                // instead of replaced.
                var outputText = GenerateOutputText(originalText, parser, _allClasses[i], outputFileNames[i], outputDirectory);

                var kvp = new KeyValuePair<string, string>(outputFileNames[i], outputText);
                _generatedSources.Add(kvp);
            }
        }

        /// <summary>
        /// Generates the project files
        /// </summary>
        private void GenerateProjectFiles()
        {
            //Build a list of the output files
            var testFiles = _generatedSources.ConvertAll(pair => pair.Key);
            // Every parser receives the full list of test file names; an empty or null result adds
            // nothing, otherwise the project is named UnitTests plus that parser's project
            // extension and written with the tests.
            foreach (var parser in _parsers)
            {
                var projectText = parser.GenerateProjectFile(testFiles);
                if (!string.IsNullOrEmpty(projectText))
                {
                    var projectName = string.Concat("UnitTests", parser.ProjectExtension);
                    _generatedSources.Add(new KeyValuePair<string, string>(projectName, projectText));
                }
            }

        }

        /// <summary>
        /// Adds a message to the generation results that one or more files were
        /// skipped due to input errors
        /// </summary>
        /// <param name="result">Results of the run</param>
        private void ProcessSkippedInputFiles(GenerationResult result)
        {
            // Nothing is reported when every file contained classes.
            if (_skippedInputFiles.Count == 0)
                return;

            // The message is a "File skipped" heading, a blank line and one file name per line; in
            // console mode it is printed instead of being added as a warning.
            StringBuilder sb = new StringBuilder(4096);

            sb.AppendLine("File skipped");
            sb.AppendLine();
            foreach (var file in _skippedInputFiles)
            {
                sb.AppendLine(file);
            }

            if (_isConsoleMode)
            {
                Console.WriteLine(sb);
                return;
            }

            result.AddMessage(new GenerationMessage(MessageType.Warning, "Some files skipped", sb.ToString()));
        }

        /// <summary>
        /// Generates the output text
        /// </summary>
        /// <param name="template">Template text (the input)</param>
        /// <param name="parser">Parser used to create the Class Info</param>
        /// <param name="classInfo">Class information</param>   
        /// <param name="outputFileName">Output file name</param>
        /// <param name="outputDirectory">Location of the generated files</param>
        /// <returns>Output text based on the template and the input source file</returns>
        private string GenerateOutputText(string template, BaseParser parser, ClassInfo classInfo, string outputFileName, string outputDirectory)
        {
            // Stays true unless an existing file is merged; a merged text already received its
            // property and method tests through CreateOutputTextBuilder, so includes and member
            // blocks are not generated again.
            bool justCreated = true;
            StringBuilder outputTextBuilder = null;

            //Check if the file currently exists
            if (_overwriteFiles == false && !string.IsNullOrEmpty(outputDirectory))
            {
                // Merging needs overwriting off, a known directory and an existing file; the text
                // overload passes a null directory and so never merges.
                string existingFile = Path.Combine(outputDirectory, outputFileName);
                if (File.Exists(existingFile))
                {
                    outputTextBuilder = CreateOutputTextBuilder(template, File.ReadAllText(existingFile), parser, classInfo);
                    justCreated = false;
                }
            }

            // Otherwise generation starts from the template with its help block removed.
            if (outputTextBuilder is null)
                outputTextBuilder = new StringBuilder(template);


            //Process the included files
            outputTextBuilder.Replace(TemplateConstants.Year, DateTime.Today.Year.ToString());
            // These replacements run for new and merged texts alike; in a merged file they fill
            // the marks still present in newly inserted tests, such as the class variable mark.
            outputTextBuilder.Replace(TemplateConstants.CompanyName, GetCompanyName(classInfo.Namespace));
            outputTextBuilder.Replace(TemplateConstants.Project, GetProjectName(classInfo.Namespace));
            outputTextBuilder.Replace(TemplateConstants.FileName, outputFileName);
            outputTextBuilder.Replace(TemplateConstants.AssemblyName, classInfo.AssemblyName);
            outputTextBuilder.Replace(TemplateConstants.AssemblyEnglishName, classInfo.AssemblyEnglishName);
            // Dates and times use the current culture's short and long formats at the moment of
            // generation.
            outputTextBuilder.Replace(TemplateConstants.DateShort, DateTime.Now.ToShortDateString());
            outputTextBuilder.Replace(TemplateConstants.DateLong, DateTime.Now.ToLongDateString());
            outputTextBuilder.Replace(TemplateConstants.TimeShort, DateTime.Now.ToShortTimeString());
            outputTextBuilder.Replace(TemplateConstants.TimeLong, DateTime.Now.ToLongTimeString());
            outputTextBuilder.Replace(TemplateConstants.UserName, Environment.UserName);

            // Includes are generated only for new texts and before the namespace mark is replaced;
            // includes already written in the template are left out.
            if (justCreated)
                GenerateIncludes(outputTextBuilder, classInfo.Includes, template, parser.SingleLineComment);

            outputTextBuilder.Replace(TemplateConstants.Namespace, classInfo.Namespace);

            //Process the template places
            if (justCreated)
            {
                // Member tests are generated before the class marks are filled below, because the
                // generated tests contain class marks such as the class variable and class name.
                GenerateProperties(outputTextBuilder, parser, classInfo);
                GenerateMethods(outputTextBuilder, parser, classInfo);
            }

            //Now process the class info
            outputTextBuilder.Replace(TemplateConstants.ClassSummary, classInfo.ClassSummary);
            // A nested name such as Outer.Inner cannot appear in a class declaration, so the
            // declaration built from parser.ClassDefinition is rewritten to Outer_Inner; this must
            // run before the general class-name replacement consumes the mark.
            if (classInfo.ClassName.Contains("."))
            {
                //Replace the class definition for nested class tests
                string from = string.Format(parser.ClassDefinition, TemplateConstants.ClassName);
                string to = string.Format(parser.ClassDefinition, classInfo.ClassName.Replace('.', '_'));
                outputTextBuilder.Replace(from, to);
            }

            outputTextBuilder.Replace(TemplateConstants.ClassName, classInfo.ClassName);
            outputTextBuilder.Replace(TemplateConstants.ClassEnglishName, classInfo.EnglishName);

            // The class variable mark gets the prefix plus the camel or pascal name, while the
            // local variable mark below always gets the camel name without prefix.
            outputTextBuilder.Replace(TemplateConstants.ClassVariableName,
                                              string.Format("{0}{1}",
                                                            _classVariablePrefix,
                                                            _classVariableCasing == Casing.Camel ? classInfo.CamelName : classInfo.PascalName));
            outputTextBuilder.Replace(TemplateConstants.ClassLocalVariableName, classInfo.CamelName);

            // The finished text gets a last pass through the parser's ProcessSummaryText before it
            // is returned.
            return parser.ProcessSummaryText(outputTextBuilder.ToString());
        }

        /// <summary>
        /// Creates a string builder to precess a file that already exists
        /// </summary>
        /// <param name="template">Template that holds the regions to replace (the methods and the properties)</param>
        /// <param name="existingText">Existing file text</param>
        /// <param name="parser">Language parser</param>
        /// <param name="classInfo">Class to process</param>
        /// <returns></returns>
        private StringBuilder CreateOutputTextBuilder(string template, string existingText, BaseParser parser, ClassInfo classInfo)
        {
            // The existing file is the starting text; the property and method blocks are read from
            // the template, because the file no longer contains the marks.
            var outputTextBuilder = new StringBuilder(existingText);

            // Properties are inserted before methods; each insertion searches the builder again,
            // so the first insertion does not spoil the second one's position.
            GenerateProperties(template, existingText, outputTextBuilder, parser, classInfo);
            GenerateMethods(template, existingText, outputTextBuilder, parser, classInfo);

            return outputTextBuilder;
        }

        /// <summary>
        /// Gets a sub string from the template
        /// </summary>
        /// <param name="text">Text to search</param>
        /// <param name="from">Substring to mark start of sequence</param>
        /// <param name="to">Substring to mark end of sequence</param>
        private static string GetSubstring(string text, string from, string to)
        {
            //Ignore null or empty
            if (string.IsNullOrEmpty(text))
                return null;

            //Find the matching start
            int indexStart = text.IndexOf(from);
            if (indexStart == -1)
                return null;

            //Move backwards over the white space until the start of the line
            while (indexStart - 1 >= 0)
            {
                // The start moves back over whitespace but stops at a newline character or any
                // visible character, so the block includes its mark line's indentation, e.g. four
                // spaces before the mark are kept.
                if (!char.IsWhiteSpace(text[indexStart - 1]))
                    break;

                //This was the start of the line so stop moving backwards
                if (Environment.NewLine.Contains(text[indexStart - 1]))
                    break;

                indexStart--;
            }

            //Move starting at the found index trying to locate the last item
            int indexEnd = text.IndexOf(to, indexStart);

            //Did not find an end
            if (indexEnd == -1)
                return null;


            // The end is searched from the adjusted start, and the result runs through the whole
            // end mark; null is returned for empty text or a missing mark, and callers treat null
            // as no block.
            return text.Substring(indexStart, indexEnd - indexStart + to.Length);
        }

        /// <summary>
        /// If there were include files, they are put at the top of the text
        /// </summary>
        private static void GenerateIncludes(StringBuilder outputTextBuilder, IEnumerable<string> includes, string template, string singleLineComment)
        {
            // Includes are joined with newlines and no trailing newline; an include already
            // present anywhere in the template is skipped, so with the template holding one using
            // line only the other usings are added.
            var includesString = new StringBuilder();

            foreach (string include in includes)
            {
                if (template.Contains(include))
                    continue;

                if (includesString.Length != 0)
                    includesString.AppendLine();

                includesString.Append(include);
            }

            // The comment-prefixed includes mark is replaced by the joined text; with no new
            // includes only the mark itself disappears and its line stays empty.
            outputTextBuilder.Replace(singleLineComment + TemplateConstants.Includes, includesString.ToString());
        }

        /// <summary>
        /// Generate the NUnit tests for the class properties
        /// </summary>
        private void GenerateProperties(StringBuilder outputTextBuilder, BaseParser parser, ClassInfo classInfo)
        {
            // For a new text the block is taken from the builder's current text and replaced in
            // place, from the begin mark's indentation through the end mark.
            string propertiesTemplate = GetPropertiesTemplate(outputTextBuilder.ToString(), parser);

            if (string.IsNullOrEmpty(propertiesTemplate))
                return;

            outputTextBuilder.Replace(propertiesTemplate, GenerateProperties(propertiesTemplate, null, parser, classInfo));
        }

        /// <summary>
        /// Generate the NUnit tests for the class properties into an existing file
        /// </summary>
        private void GenerateProperties(string template, string existingText, StringBuilder outputTextBuilder, BaseParser parser, ClassInfo classInfo)
        {
            // For a merge the block comes from the template, because the existing file no longer
            // holds the marks.
            string propertiesTemplate = GetPropertiesTemplate(template, parser);
            if (string.IsNullOrEmpty(propertiesTemplate))
                return;

            string generatedProperties = GenerateProperties(propertiesTemplate, existingText, parser, classInfo);
            // Nothing is inserted when every property already has a test.
            if (string.IsNullOrEmpty(generatedProperties))
                return;

            // The placeholder message line is removed once real tests arrive; the tests go just
            // above the end of the Property Tests region, and nothing is inserted when the file
            // has no such region.
            RemoveSpecialMessage(outputTextBuilder, "Delete All Property Tests");
            int indexForInsert = GetIndexForInsert(outputTextBuilder, "Property Tests", parser);
            if (indexForInsert != -1)
                outputTextBuilder.Insert(indexForInsert, generatedProperties + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Generate the NUnit tests for the class properties
        /// </summary>
        private string GenerateProperties(string propertiesTemplate, string existingText, BaseParser parser, ClassInfo classInfo)
        {
            var outputTextBuilder = new StringBuilder();
            // Yields the repeatable per-property part between the marks; its leading whitespace
            // becomes the indentation for region and placeholder lines.
            string text = RemoveTemplateMarks(propertiesTemplate, parser, true);
            string beginningSpace = GetBeginningSpace(text);

            //Start the region for a new file
            if (Path.GetExtension(_templateFileName) == parser.SourceExtension && string.IsNullOrEmpty(existingText))
            {
                // Region lines are written only for new texts and only when the template extension
                // equals the parser's source extension, e.g. a .cs template with the C# parser; a
                // .txt template gets none.
                outputTextBuilder.Append(beginningSpace);
                outputTextBuilder.AppendLine(parser.GetStartOfRegion("Property Tests"));
                outputTextBuilder.AppendLine();
            }

            if (classInfo.Properties.Any())
            {
                bool isFirstProperty = true;
                foreach (PropertyInfo property in classInfo.Properties)
                {
                    //Skip the properties that already have a test
                    if (!string.IsNullOrEmpty(existingText) && CheckPropertyTestExists(parser, text, existingText, property.Name))
                        continue;

                    // Skips, in a merge, properties whose test name already appears in the file;
                    // for the rest the Const lines are resolved for the property type before any
                    // other mark is replaced.
                    var propertyBuilder = new StringBuilder(GenerateConst(text, property.Type, parser, false));
                    propertyBuilder.Replace(TemplateConstants.PropertySummary, property.Summary);

                    //A read only property cannot be set
                    if (property.Access == PropertyAccess.ReadOnly)
                    {
                        // For a read-only property, each line assigning to class variable dot
                        // property name is replaced by a comment, keeping that line's indentation.
                        string setter = string.Format("{0}.{1} =", TemplateConstants.ClassVariableName, TemplateConstants.PropertyName);
                        ReplaceLinesText(propertyBuilder, setter, parser.SingleLineComment + " Read only property");
                    }

                    if (property.IsIndexer)
                    {
                        // For indexers, member access on the class variable, the local variable or
                        // the class name is rewritten with the property's format strings before
                        // the plain property-name mark is filled, which would otherwise break
                        // these patterns.
                        propertyBuilder.Replace(string.Format("{0}.{1}", TemplateConstants.ClassVariableName, TemplateConstants.PropertyName),
                            string.Format(property.TestIndexerFormatString, TemplateConstants.ClassVariableName));
                        propertyBuilder.Replace(string.Format("{0}.{1}", TemplateConstants.ClassLocalVariableName, TemplateConstants.PropertyName),
                            string.Format(property.TestIndexerFormatString, TemplateConstants.ClassLocalVariableName));
                        propertyBuilder.Replace(string.Format("{0}.{1}", TemplateConstants.ClassName, TemplateConstants.PropertyName),
                            string.Format(property.IndexerNameFormatString, TemplateConstants.ClassName));
                    }

                    propertyBuilder.Replace(TemplateConstants.PropertyName, property.Name);
                    propertyBuilder.Replace(TemplateConstants.PropertyEnglishName, property.EnglishName);
                    propertyBuilder.Replace(TemplateConstants.PropertyType, property.Type);
                    propertyBuilder.Replace(TemplateConstants.XsdType, property.XsdType);
                    propertyBuilder.Replace(TemplateConstants.PropertyAccess, GetPropertyAccessString(property));
                    propertyBuilder.Replace(TemplateConstants.ExpectedValue, property.ExpectedValue);
                    propertyBuilder.Replace(TemplateConstants.PropertySignature, property.Signature);

                    //Static properties are called on the class
                    if (classInfo.IsStaticOrShared || property.IsStaticOrShared)
                        propertyBuilder.Replace(TemplateConstants.ClassVariableName, classInfo.ClassName);

                    // Tests are separated by a line break and one blank line; the first test gets
                    // no separator.
                    if (isFirstProperty)
                        isFirstProperty = false;
                    else
                    {
                        outputTextBuilder.AppendLine();
                        outputTextBuilder.AppendLine();
                    }

                    outputTextBuilder.Append(propertyBuilder.ToString());
                }
            }
            else if (string.IsNullOrEmpty(existingText))
            {
                // The placeholder comment is written only for new texts; a merge of a class
                // without properties returns empty text, so the caller inserts nothing.
                outputTextBuilder.Append(beginningSpace);
                outputTextBuilder.Append(parser.SingleLineComment);
                outputTextBuilder.Append(" No properties to test");
            }

            //End the region for a new file
            if (Path.GetExtension(_templateFileName) == parser.SourceExtension && string.IsNullOrEmpty(existingText))
            {
                // The end region line follows one blank line after the last test.
                outputTextBuilder.AppendLine();
                outputTextBuilder.AppendLine();
                outputTextBuilder.Append(beginningSpace);
                outputTextBuilder.Append(parser.GetEndOfRegion("Property Tests"));
            }


            return outputTextBuilder.ToString();
        }

        /// <summary>
        /// Generate tests for all methods of the class
        /// </summary>
        private void GenerateMethods(StringBuilder outputTextBuilder, BaseParser parser, ClassInfo classInfo)
        {
            // Same in-place replacement as for properties, using the method block marks.
            string methodsTemplate = GetMethodsTemplate(outputTextBuilder.ToString(), parser);

            if (string.IsNullOrEmpty(methodsTemplate))
                return;

            outputTextBuilder.Replace(methodsTemplate, GenerateMethods(methodsTemplate, null, parser, classInfo));
        }

        /// <summary>
        /// Generate tests for all methods of the class into an existing file
        /// </summary>
        private void GenerateMethods(string template, string existingText, StringBuilder outputTextBuilder, BaseParser parser, ClassInfo classInfo)
        {
            // For a merge the block comes from the template, because the existing file no longer
            // holds the marks.
            string methodsTemplate = GetMethodsTemplate(template, parser);
            if (string.IsNullOrEmpty(methodsTemplate))
                return;

            string generatedMethods = GenerateMethods(methodsTemplate, existingText, parser, classInfo);
            if (string.IsNullOrEmpty(generatedMethods))
                return;

            // As with properties, the placeholder line is removed and new tests go just above the
            // end of the Method Tests region; without that region nothing is inserted.
            RemoveSpecialMessage(outputTextBuilder, "Delete All Method Tests");
            int indexForInsert = GetIndexForInsert(outputTextBuilder, "Method Tests", parser);
            if (indexForInsert != -1)
                outputTextBuilder.Insert(indexForInsert, generatedMethods + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Generate tests for all methods
        /// </summary>
        private string GenerateMethods(string methodsTemplate, string existingText, BaseParser parser, ClassInfo classInfo)
        {
            var outputTextBuilder = new StringBuilder();
            // Const marks in the method block are resolved only inside the parameters block,
            // through GenerateParameters.
            string text = RemoveTemplateMarks(methodsTemplate, parser, false);
            string beginningSpace = GetBeginningSpace(text);

            //Start the region for a new file
            if (Path.GetExtension(_templateFileName) == parser.SourceExtension && string.IsNullOrEmpty(existingText))
            {
                outputTextBuilder.Append(beginningSpace);
                outputTextBuilder.AppendLine(parser.GetStartOfRegion("Method Tests"));
                outputTextBuilder.AppendLine();
            }

            if (classInfo.Methods.Any())
            {
                bool isFirstMethod = true;
                foreach (MethodInfo method in classInfo.Methods)
                {
                    //Constructors are not tested
                    if (method.IsConstructor)
                        continue;

                    //Skip the methods that already have a test
                    if (!string.IsNullOrEmpty(existingText) && CheckMethodTestExists(parser, methodsTemplate, existingText, method))
                        continue;

                    // Constructors are skipped, and in a merge so is any method whose test name
                    // the file already contains; each remaining method starts from a fresh copy of
                    // the block.
                    var methodBuilder = new StringBuilder(text);

                    // An empty return type means there is no value to check: an inline result
                    // assignment is stripped first so the call survives, e.g. results mark plus "
                    // = obj.Save()" becomes "obj.Save()", then expected and result lines are
                    // removed.
                    if (string.IsNullOrEmpty(method.ReturnType))
                    {
                        //Nothing is returned so remove the expected value and the results
                        RemoveLinesWithText(methodBuilder, TemplateConstants.ExpectedDefinition);
                        methodBuilder.Replace(string.Format("{0} = ", TemplateConstants.ResultsDefinition), null);
                        RemoveLinesWithText(methodBuilder, TemplateConstants.ResultsDefinition);
                        methodBuilder.Replace(string.Format("{0} = ", TemplateConstants.Results), null);
                        RemoveLinesWithText(methodBuilder, TemplateConstants.Results);
                        // Removes every remaining line that contains "result" in lowercase,
                        // including lines with "results", such as assertions on the result.
                        RemoveLinesWithText(methodBuilder, "result");
                    }
                    else
                    {
                        // With a return value, the expected-value line is replaced by the parser's
                        // declaration, keeping its indentation.
                        ReplaceLinesText(methodBuilder, TemplateConstants.ExpectedDefinition, parser.ExpectedDefinition);

                        // Both assignment forms, to the results mark and to the results-definition
                        // mark, are rewritten to the parser's results declaration assigned from
                        // the call; operators use the parser's operator call instead of class
                        // variable dot method name.
                        var resultAssignments = new string[2];
                        resultAssignments[0] = string.Format("{0} = {1}.{2}", TemplateConstants.Results, TemplateConstants.ClassVariableName, TemplateConstants.MethodName);
                        resultAssignments[1] = string.Format("{0} = {1}.{2}", TemplateConstants.ResultsDefinition, TemplateConstants.ClassVariableName, TemplateConstants.MethodName);

                        string methodCall = method.OperatorType != OperatorType.None
                            ? parser.GetOperatorCall(method, TemplateConstants.ClassVariableName)
                            : string.Format("{0}.{1}", TemplateConstants.ClassVariableName, TemplateConstants.MethodName);

                        string resultDefinition = string.Format("{0} = {1}", parser.ResultsDefinition, methodCall);

                        bool isFound = false;
                        foreach (string resultAssignment in resultAssignments)
                        {
                            if (methodBuilder.ToString().Contains(resultAssignment))
                            {
                                methodBuilder.Replace(resultAssignment, resultDefinition);
                                isFound = true;
                            }
                        }

                        // When an assignment was rewritten, separate definition lines are
                        // redundant and removed; otherwise the definition line becomes a
                        // declaration ended by the parser's terminator.
                        if (isFound)
                            RemoveLinesWithText(methodBuilder, TemplateConstants.ResultsDefinition);
                        else
                            ReplaceLinesText(methodBuilder, TemplateConstants.ResultsDefinition, parser.ResultsDefinition + parser.Terminator);

                        // Remaining results marks become the variable name results.
                        methodBuilder.Replace(TemplateConstants.Results, "results");
                    }

                    //Methods that are not public are called through reflection
                    if (!method.IsPublic)
                    {
                        // Non-public methods: the line holding "method-name mark(parameter-values
                        // mark)" becomes the parser's reflection call. This must run before
                        // GenerateParameters, because the reflection call carries the
                        // parameter-values mark when the method has parameters.
                        string methodCall = string.Format("{0}({1})", TemplateConstants.MethodName, TemplateConstants.ParametersValues);
                        string reflectionCall = parser.GetCallViaReflection(TemplateConstants.ClassName,
                            TemplateConstants.ClassLocalVariableName,
                            method.Name,
                            method.IsStaticOrShared,
                            method.Parameters.Any() ? TemplateConstants.ParametersValues : null,
                            !string.IsNullOrEmpty(method.ReturnType));

                        ReplaceLinesText(methodBuilder, methodCall, reflectionCall);
                        // Any results mark still present at this point becomes result rather than
                        // results.
                        methodBuilder.Replace(TemplateConstants.Results, "result");
                    }

                    // Parameters are generated before the method-name mark is replaced; a
                    // MethodIndex of 0 leaves the index mark empty, so only nonzero indexes appear
                    // in the test name.
                    GenerateParameters(methodBuilder, parser, method);
                    methodBuilder.Replace(TemplateConstants.MethodSummary, method.Summary);
                    methodBuilder.Replace(TemplateConstants.MethodName, method.Name);
                    methodBuilder.Replace(TemplateConstants.MethodEnglishName, method.EnglishName);
                    methodBuilder.Replace(TemplateConstants.MethodSignature, method.Signature);
                    methodBuilder.Replace(TemplateConstants.MethodIndex, method.MethodIndex != 0 ? method.MethodIndex.ToString() : null);
                    methodBuilder.Replace(TemplateConstants.ReturnType, method.ReturnType);
                    methodBuilder.Replace(TemplateConstants.ExpectedReturn, method.ExpectedReturn);

                    //Static methods are called on the class, operators keep their own call
                    if (classInfo.IsStaticOrShared || (method.IsStaticOrShared && method.OperatorType == OperatorType.None))
                        methodBuilder.Replace(TemplateConstants.ClassVariableName, classInfo.ClassName);

                    if (isFirstMethod)
                        isFirstMethod = false;
                    else
                    {
                        outputTextBuilder.AppendLine();
                        outputTextBuilder.AppendLine();
                    }

                    outputTextBuilder.Append(methodBuilder.ToString());
                }
            }
            else
            {
                // This placeholder is written whenever the method list is empty, in a merge as
                // well; a class whose only methods are constructors gets no placeholder and an
                // empty block.
                outputTextBuilder.Append(beginningSpace);
                outputTextBuilder.Append(parser.SingleLineComment);
                outputTextBuilder.Append(" No methods to test");
            }

            //End the region for a new file
            if (Path.GetExtension(_templateFileName) == parser.SourceExtension && string.IsNullOrEmpty(existingText))
            {
                outputTextBuilder.AppendLine();
                outputTextBuilder.AppendLine();
                outputTextBuilder.Append(beginningSpace);
                outputTextBuilder.Append(parser.GetEndOfRegion("Method Tests"));
            }


            return outputTextBuilder.ToString();
        }

        /// <summary>
        /// Generates the text for the parameters given a template, method and parser
        /// </summary>
        /// <param name="builder">String builder that was built from the method template file</param>
        /// <param name="parser">Language parser</param>
        /// <param name="method">Method to process</param>
        private static void GenerateParameters(StringBuilder builder, BaseParser parser, MethodInfo method)
        {
            // The parameters block is located together with its indentation; when the template has
            // none, only the call signature is produced.
            string from = string.Concat(parser.SingleLineComment, TemplateConstants.BeginParameters);
            string to = string.Concat(parser.SingleLineComment, TemplateConstants.EndParameters);

            string substring = GetSubstring(builder.ToString(), from, to);

            string callParameterSignature = string.Empty;
            if (method.Parameters.Any())
            {
                StringBuilder parametersBuilder = string.IsNullOrEmpty(substring) ? null : new StringBuilder();
                // The marker lines are stripped so the remaining lines serve as the per-parameter
                // template.
                string parameterTemplate = string.IsNullOrEmpty(substring) ? null : RemoveFirstAndLastLines(substring);

                bool isFirstParameter = true;
                foreach (ParameterInfo parameter in method.Parameters)
                {
                    //The first parameter of an operator is the class itself
                    if (method.OperatorType != OperatorType.None && isFirstParameter)
                    {
                        // For operators the first parameter is the class instance itself and is
                        // skipped entirely.
                        isFirstParameter = false;
                        continue;
                    }

                    if (!isFirstParameter)
                        callParameterSignature += ", ";

                    // Call signatures are joined with ", ", e.g. parameters a and b give "a, b".
                    callParameterSignature += parameter.CallSignature;

                    if (parametersBuilder != null)
                    {
                        // ref and out parameters get their Const line deleted; other parameters
                        // get the form the parser chooses for their type.
                        var text = GenerateConst(parameterTemplate, parameter.Type, parser, parameter.IsRefParameter || parameter.IsOutParameter);

                        var subBuilder = new StringBuilder(text);
                        subBuilder.Replace(TemplateConstants.ParameterType, parameter.Type);
                        subBuilder.Replace(TemplateConstants.ParameterName, parameter.Name);

                        subBuilder.Replace(TemplateConstants.ParameterValue, parameter.Value);

                        subBuilder.Replace(TemplateConstants.ParameterNullValue, parameter.NullValue);
                        subBuilder.Replace(TemplateConstants.ParameterMinValue, parameter.MinValue);
                        subBuilder.Replace(TemplateConstants.ParameterMaxValue, parameter.MaxValue);

                        // Parameter blocks are joined by newlines, with no trailing newline.
                        var replaceText = isFirstParameter ? subBuilder.ToString() : Environment.NewLine + subBuilder.ToString();
                        parametersBuilder.Append(replaceText);
                    }

                    isFirstParameter = false;
                }

                // The whole marked block is replaced by the generated parameters; for a method
                // without parameters the block's lines are removed, and nothing happens when the
                // template has no block.
                if (parametersBuilder != null)
                    builder.Replace(substring, parametersBuilder.ToString());
            }
            else //The method has no parameters
                RemoveLinesWithText(builder, substring);

            // Ordinary calls get the joined signature; for an operator, the parameter-values mark
            // with its parentheses becomes the second parameter's call signature when there are
            // exactly two parameters, and is removed otherwise.
            if (method.OperatorType == OperatorType.None)
                builder.Replace(TemplateConstants.ParametersValues, callParameterSignature);
            else
                builder.Replace(string.Format("({0})", TemplateConstants.ParametersValues), method.Parameters.Count() == 2 ? method.Parameters.Skip(1).First().CallSignature : null);
        }

        /// <summary>
        /// Gets the company name from the first name of a package or namespace
        /// </summary>
        /// <example>
        /// MyCompany.Display.Library would use "MyCompany"
        /// </example>
        private static string GetCompanyName(string @namespace)
        {
            // Takes the first dot-separated field of the namespace and passes it through
            // SystemUtil.GetCompanyName before it is used.
            string companyName = StringUtil.GetField(@namespace, 1, ".");
            return SystemUtil.GetCompanyName(companyName);
        }

        /// <summary>
        /// Determines the project name from the namespace
        /// </summary>
        /// <example>
        /// MyCompany.MyProject.Library would return "My Project"
        /// </example>
        private static string GetProjectName(string @namespace)
        {
            return StringUtil.InsertSpaces(StringUtil.GetField(@namespace, 2, "."));
        }

        /// <summary>
        /// Gets the property access string
        /// </summary>
        private static string GetPropertyAccessString(PropertyInfo property)
        {
            // Any other access value gives null, which makes the access mark be replaced by
            // nothing.
            switch (property.Access)
            {
                case PropertyAccess.ReadOnly:
                    return "Read Only";
                case PropertyAccess.WriteOnly:
                    return "Write Only";
                case PropertyAccess.ReadWrite:
                    return "Read/Write";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Removes the template marks and code prior to the NUnit tests
        /// </summary>
        /// <param name="template">Template to process</param>
        /// <param name="parser">Language parser</param>
        /// <param name="isPropertiesTemplate">True to delete properties template, otherwise false to remove methods template</param>
        private static string RemoveTemplateMarks(string template, BaseParser parser, bool isPropertiesTemplate)
        {
            string beginMark = parser.SingleLineComment + (isPropertiesTemplate ? TemplateConstants.BeginProperties : TemplateConstants.BeginMethods);
            string endMark = parser.SingleLineComment + (isPropertiesTemplate ? TemplateConstants.EndProperties : TemplateConstants.EndMethods);

            // Everything through the end of the begin mark is dropped, then the rest of that
            // mark's line; GetSubstring already found the block, so the mark is present.
            string text = template.Remove(0, template.IndexOf(beginMark) + beginMark.Length);

            //Remove the end of the begin mark line
            if (text.StartsWith(Environment.NewLine))
                text = text.Remove(0, Environment.NewLine.Length);

            int indexOfLastNewLine = text.LastIndexOf(Environment.NewLine);
            int indexOfEnd = text.IndexOf(endMark);

            // With no newline left, the block sat on a single line and is cut at the end mark.
            if (indexOfLastNewLine == -1)
                return text.Remove(indexOfEnd);

            //Walk backwards to the beginning of the line to remove extra whitespace
            int index = indexOfEnd - 1;
            // When only whitespace separates the end mark from the last newline, the cut is made
            // at that newline, dropping the mark's indentation and the final line break; e.g.
            // "test" plus newline plus four spaces and the end mark becomes "test".
            while (index > indexOfLastNewLine && char.IsWhiteSpace(text[index]))
                index--;

            return index == indexOfLastNewLine ? text.Remove(indexOfLastNewLine) : text.Remove(indexOfEnd);
        }

        /// <summary>
        /// Removes the first and last line of text
        /// This is typically used to remove the parameter markers
        /// </summary>
        private static string RemoveFirstAndLastLines(string text)
        {
            // The marker lines around a parameters block are dropped, e.g. begin mark, newline, "
            // x = 1;", newline, end mark becomes "  x = 1;".
            return RemoveLastLine(RemoveFirstLine(text));
        }

        /// <summary>
        /// Removes the first line of text. Typically the marker tag
        /// </summary>
        private static string RemoveFirstLine(string text)
        {
            var index = text.IndexOf(Environment.NewLine);
            // A text without a newline, or whose only newline is at its very end, is returned
            // unchanged.
            if (index == -1 || index + Environment.NewLine.Length == text.Length)
                return text;


            return text.Substring(index + Environment.NewLine.Length);
        }

        /// <summary>
        /// Removes the last line of text
        /// </summary>
        private static string RemoveLastLine(string text)
        {
            string newLineString = Environment.NewLine;
            int lastIndex = text.LastIndexOf(newLineString);
            // Everything from the last newline onward is dropped; a text without newlines is
            // returned whole.
            return lastIndex == -1 ? text : text.Substring(0, lastIndex);
        }

        /// <summary>
        /// Removes the lines that contain the substring to remove
        /// </summary>
        /// <param name="builder">Text containing the substring</param>
        /// <param name="textToRemove">Substring to remove</param>
        private static void RemoveLinesWithText(StringBuilder builder, string textToRemove)
        {
            // Null or empty text is ignored, so callers may pass a missing block.
            if (string.IsNullOrEmpty(textToRemove))
                return;

            string replaced = builder.ToString();
            int index = replaced.IndexOf(textToRemove);
            if (index == -1)
                return;

            //Find the start of the line
            int lastNewlineIndex = replaced.LastIndexOf(Environment.NewLine, index);

            //Find the end of the line
            int nextNewlineIndex = replaced.IndexOf(Environment.NewLine, index + textToRemove.Length);

            // The removal runs from the start of the first line containing the text to the end of
            // the last one, newline included; e.g. in "a", newline, "xMARKy", newline, "b",
            // removing MARK leaves "a", newline, "b".
            int lineStart = lastNewlineIndex != -1 ? lastNewlineIndex + Environment.NewLine.Length : 0;

            int charactersToRemove = nextNewlineIndex != -1
                ? nextNewlineIndex + Environment.NewLine.Length - lineStart
                : replaced.Length - lineStart;

            builder.Remove(lineStart, charactersToRemove);
            replaced = builder.ToString();


            // Recurses until no occurrence remains, removing one occurrence's lines per call.
            if (replaced.Contains(textToRemove))
                RemoveLinesWithText(builder, textToRemove);


        }

        /// <summary>
        /// Replaces the lines that contain old text with new text, keeping the indentation of the line
        /// </summary>
        /// <param name="builder">Text containing old text</param>
        /// <param name="oldText">String to replace</param>
        /// <param name="newText">New text</param>
        private static void ReplaceLinesText(StringBuilder builder, string oldText, string newText)
        {
            //Ignore null or empty
            if (string.IsNullOrEmpty(oldText))
                return;

            var replaced = builder.ToString();
            var index = replaced.IndexOf(oldText);
            if (index == -1)
                return;

            //Find the first character of the line that is not white space
            var lastNewlineIndex = replaced.LastIndexOf(Environment.NewLine, index);
            // lineStart begins at the newline itself, which is whitespace, so the loop lands on
            // the first visible character; the replaced span thus keeps the indentation and
            // excludes the line break.
            int lineStart = lastNewlineIndex != -1 ? lastNewlineIndex : 0;
            while (char.IsWhiteSpace(replaced[lineStart]))
                lineStart++;

            //Find the end of the line
            var lineEnd = replaced.IndexOf(Environment.NewLine, index + oldText.Length);
            int characterCount = lineEnd != -1 ? lineEnd - lineStart : replaced.Length - lineStart;
            string line = replaced.Substring(lineStart, characterCount);

            //Indent each following line of the new text like the replaced line
            int spaceCount = lastNewlineIndex != -1 ? lineStart - (lastNewlineIndex + Environment.NewLine.Length) : lineStart;
            int searchStart = 0;
            int newLineIndex;
            while ((newLineIndex = newText.IndexOf(Environment.NewLine, searchStart)) != -1)
            {
                if (newLineIndex != newText.Length - Environment.NewLine.Length)
                    newText = newText.Insert(newLineIndex + Environment.NewLine.Length, string.Empty.PadRight(spaceCount, ' '));

                searchStart = newLineIndex + 1;
            }

            // Every identical copy of the line is replaced at once; the call repeats while oldText
            // remains elsewhere.
            builder.Replace(line, newText);
            replaced = builder.ToString();

            if (replaced.Contains(oldText))
                ReplaceLinesText(builder, oldText, newText);

        }

        /// <summary>
        /// Processes the const lines and determines if we should generate "const" for the parameter or not
        /// </summary>
        /// <param name="template">Template to process</param>
        /// <param name="type">Parameter type (should we generate "new SomeParameter()"</param>
        /// <param name="parser">Parser for this programing language</param>
        /// <param name="deleteConst">If true, delete the const declaration, otherwise delete the appropriate parameters</param>
        private static string GenerateConst(string template, string type, BaseParser parser, bool deleteConst = false)
        {
            var index = template.IndexOf(TemplateConstants.Const);

            while (index != -1)
            {
                //The const line runs to the end of the line
                var lineEnd = template.IndexOf(Environment.NewLine, index);
                // A Const line runs from the mark to the end of its line, or to the end of the
                // text, and is rewritten by parser.ProcessConstLine for the given type;
                // string.Replace changes every identical copy.
                var substring = lineEnd != -1
                    ? template.Substring(index, lineEnd - index)
                    : template.Substring(index, template.Length - index);

                template = template.Replace(substring, parser.ProcessConstLine(substring, type, deleteConst));

                // The search resumes one character after the previous mark position, in the
                // already rewritten text.
                if (index + 1 != template.Length)
                    index = template.IndexOf(TemplateConstants.Const, index + 1);
                else
                    break;
            }

            return template;
        }

        /// <summary>
        /// Gets the properties template from the captured input template
        /// </summary>
        /// <param name="template">Template code (template source file)</param>
        /// <param name="parser">Source parser</param>
        private static string GetPropertiesTemplate(string template, BaseParser parser)
        {
            var from = parser.SingleLineComment + TemplateConstants.BeginProperties;
            var to = parser.SingleLineComment + TemplateConstants.EndProperties;
            // Returns the block from its indentation through the end mark, or null when it is
            // absent.
            return GetSubstring(template, from, to);
        }

        /// <summary>
        /// Gets the methods template from the captured input template
        /// </summary>
        /// <param name="template">Template code (template source file)</param>
        /// <param name="parser">Source parser</param>
        private static string GetMethodsTemplate(string template, BaseParser parser)
        {
            var from = parser.SingleLineComment + TemplateConstants.BeginMethods;
            var to = parser.SingleLineComment + TemplateConstants.EndMethods;
            // Returns the block from its indentation through the end mark, or null when it is
            // absent.
            return GetSubstring(template, from, to);
        }

        /// <summary>
        /// Determines the beginning space that should come before each test
        /// </summary>
        /// <param name="text">Text to test</param>
        private static string GetBeginningSpace(string text)
        {
            string textCopy = text;

            // Newlines count as whitespace too; e.g. four spaces before "[Test]" give four spaces.
            return new string(textCopy.TakeWhile(c => char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Determines if the existing text already has a test for the property
        /// </summary>
        private static bool CheckPropertyTestExists(BaseParser parser, string propertyTemplate, string existingText, string propertyName)
        {
            // The test name comes from the first uncommented template line with the property-name
            // mark and a "(" after it; without such a line the property counts as untested.
            string testName = GetTestName(parser, propertyTemplate, TemplateConstants.PropertyName);
            if (string.IsNullOrEmpty(testName))
                return false;

            // The mark is replaced by the real name and searched anywhere in the file, so a match
            // inside a comment or a longer identifier also counts as existing.
            return existingText.Contains(testName.Replace(TemplateConstants.PropertyName, propertyName));
        }

        /// <summary>
        /// Determines if the existing text already has a test for the method
        /// </summary>
        private static bool CheckMethodTestExists(BaseParser parser, string methodTemplate, string existingText, MethodInfo method)
        {
            // The index mark is filled first, so a method with a nonzero MethodIndex is matched
            // against its numbered test name; index 0 leaves the mark empty.
            methodTemplate = methodTemplate.Replace(TemplateConstants.MethodIndex, method.MethodIndex != 0 ? method.MethodIndex.ToString() : null);

            string testName = GetTestName(parser, methodTemplate, TemplateConstants.MethodName);
            if (string.IsNullOrEmpty(testName))
                return false;

            return existingText.Contains(testName.Replace(TemplateConstants.MethodName, method.Name));
        }

        /// <summary>
        /// Gets the name of the test from the template, still containing the template mark
        /// </summary>
        /// <param name="parser">Language parser</param>
        /// <param name="text">Template text</param>
        /// <param name="template">Template mark that is part of the test name</param>
        private static string GetTestName(BaseParser parser, string text, string template)
        {
            int index = 0;
            while (true)
            {
                // Each occurrence of the mark is tried in turn; commented occurrences and lines
                // without "(" after the mark are rejected.
                index = text.IndexOf(template, index);
                if (index == -1)
                    return null;

                int indexInLine;
                string line = GetLine(text, index, out indexInLine);

                //Only use a declaration that is not commented
                if (!CheckIsCommentedAtIndex(parser, line, indexInLine) && line.Substring(indexInLine).Contains("("))
                {
                    //Walk backwards to the start of the name
                    int start = indexInLine;
                    // The name is widened over letters and digits on both sides of the mark,
                    // giving the identifier around it with the mark text still inside.
                    while (start > 0 && char.IsLetterOrDigit(line[start]))
                        start--;

                    //Walk forwards to the end of the name
                    int end = indexInLine + template.Length;
                    while (end < line.Length - 1 && char.IsLetterOrDigit(line[end]))
                        end++;

                    return line.Substring(start, end - start);
                }

                // Moving one character on skips the rejected occurrence.
                index++;
            }
        }

        /// <summary>
        /// Gets the line that contains the index
        /// </summary>
        /// <param name="text">Text to search</param>
        /// <param name="indexInText">Index in the text</param>
        /// <param name="indexInLine">Index in the returned line</param>
        private static string GetLine(string text, int indexInText, out int indexInLine)
        {
            int lineStart = text.LastIndexOf(Environment.NewLine, indexInText);
            // The line starts just after the preceding newline, or at 0, and the returned text
            // holds no line break; indexInLine is the offset within it.
            lineStart = lineStart == -1 ? 0 : lineStart + Environment.NewLine.Length;

            int lineEnd = text.IndexOf(Environment.NewLine, indexInText);
            if (lineEnd == -1)
                lineEnd = text.Length - 1;

            indexInLine = indexInText - lineStart;
            return text.Substring(lineStart, lineEnd - lineStart);
        }

        /// <summary>
        /// Determines if the index in the line is behind a single line comment
        /// </summary>
        private static bool CheckIsCommentedAtIndex(BaseParser parser, string line, int index)
        {
            // Only the first comment token on the line is considered; the index counts as
            // commented when that token starts before it, e.g. text after the token is commented
            // and text before it is not.
            int commentIndex = line.IndexOf(parser.SingleLineComment);
            if (commentIndex == -1)
                return false;

            return commentIndex < index;
        }

        /// <summary>
        /// Gets the index at the start of the line that ends the region
        /// </summary>
        /// <returns>The index or -1 if the region was not found</returns>
        private static int GetIndexForInsert(StringBuilder outputTextBuilder, string regionName, BaseParser parser)
        {
            string text = outputTextBuilder.ToString();
            // Returns -1 when the named region is absent; otherwise the search continues from the
            // region's start.
            int index = text.IndexOf(parser.GetStartOfRegion(regionName));
            if (index == -1)
                return -1;

            // The end-region text is searched without a name, so the first region end after the
            // start is used.
            index = text.IndexOf(parser.GetEndOfRegion(null), index);
            if (index == -1)
                return -1;

            // Returns the start of the line that holds the region end, so inserted tests land just
            // above it and the end line's indentation stays intact.
            index = text.LastIndexOf(Environment.NewLine, index);
            index += Environment.NewLine.Length;
            return index;
        }

        /// <summary>
        /// Removes the line with the special message and the empty lines after it
        /// </summary>
        private static void RemoveSpecialMessage(StringBuilder outputTextBuilder, string specialMessage)
        {
            string text = outputTextBuilder.ToString();
            int index = text.IndexOf(specialMessage);
            if (index == -1)
                return;

            // Removal begins at the start of the message line.
            int lineStart = text.LastIndexOf(Environment.NewLine, index);
            lineStart += Environment.NewLine.Length;

            int removeEnd = text.IndexOf(Environment.NewLine, index + specialMessage.Length);
            int nextLineEnd = removeEnd;

            //Also remove the empty lines that follow
            while (text.Substring(removeEnd, nextLineEnd - removeEnd).Trim() == string.Empty)
            {
                // Removal extends over following lines while they hold only whitespace, so the
                // message line and the blank lines after it go, stopping at the first line with
                // content.
                removeEnd = nextLineEnd + Environment.NewLine.Length;
                nextLineEnd = text.IndexOf(Environment.NewLine, removeEnd);
                if (nextLineEnd == -1)
                    break;
            }

            outputTextBuilder.Remove(lineStart, removeEnd - lineStart);
        }
        #endregion
    }
}
