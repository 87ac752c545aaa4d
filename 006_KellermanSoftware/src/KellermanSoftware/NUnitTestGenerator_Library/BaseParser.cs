/*
 * Turns source text into a list of ClassInfo records for test generation, and reads and writes
 * MSBuild-style project files around that. Parsing runs in fixed stages. The text is cut into
 * lines and whitespace-separated tokens, and tokens are joined and split by language-specific word
 * lists. They are then chained into SourceWord objects and flagged as comments, summaries, ignored
 * words or string literals. A cursor walks the chain and offers each word to recognisers, most
 * supplied by a derived language parser, which report back through protected helpers that keep
 * namespace and class stacks, a pending summary and the growing class list. Every GetClasses call
 * clears that shared state first, so one instance parses one file at a time.
 */
using System; 
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using KellermanSoftware.Common;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Derived parsers supply the language specifics through the abstract members: token lists,
    /// comment prefixes, recognisers for each construct, and value formatting for types. This class
    /// owns the parse state and the project XML.
    /// </summary>
    abstract class BaseParser
    {
        [StructLayout(LayoutKind.Auto)]
        internal struct MessageResult
        {
            internal List<string> AddedProjectFiles;

            internal List<GenerationMessage> GenerationMessages;
        }

        /// <summary>
        /// Compared with Path.GetExtension results by exact, case-sensitive equality, so it must
        /// include the leading period. It filters both project Compile items and the files given to
        /// GenerateProjectFile.
        /// </summary>
        public abstract string SourceExtension { get; }

        /// <summary>
        /// Appended to "*" to form the file pattern used when searching folders for project files
        /// that may own a source file.
        /// </summary>
        public abstract string ProjectExtension { get; }

        /// <summary>
        /// Whole lines starting with this prefix are dropped before tokenising unless they start
        /// with SummaryComment. A word starting with it in mid-line is flagged as a comment
        /// together with the rest of its line.
        /// </summary>
        public abstract string SingleLineComment { get; }

        public abstract string ClassDefinition { get; }

        public abstract string ExpectedDefinition { get; }

        public abstract string ResultsDefinition { get; }


        public abstract string Terminator { get; }

        /// <summary>
        /// When false, TryParseSourceWordAsMultiLineComment is never called during comment
        /// processing.
        /// </summary>
        protected abstract bool SupportMultiLineComment { get; }

        /// <summary>
        /// Line prefix of documentation comments. Such lines survive the comment filter, and the
        /// prefix is stripped from both the tokens and the raw text when summary text is rebuilt.
        /// </summary>
        protected abstract string SummaryComment { get; }

        /// <summary>
        /// Substrings cut out of a token as tokens of their own. Their order matters when one entry
        /// contains another; see SplitSourceWord.
        /// </summary>
        protected abstract string[] SplitWords { get; }

        /// <summary>
        /// Markers that glue a token to its neighbour when one ends, or the next starts, with the
        /// marker, even across a line break; see JoinSourceWords.
        /// </summary>
        protected abstract string[] JoinWords { get; }

        /// <summary>
        /// Matched against whole tokens, case-sensitively. An ignored token that ends a line also
        /// makes the next line continue the current one.
        /// </summary>
        protected abstract string[] IgnoredWords { get; }

        public abstract string GetStartOfRegion(string name);

        public abstract string GetEndOfRegion(string comments);

        public abstract string ProcessConstLine(string sourceLine, string type, bool deleteConst);

        public abstract string GetCallViaReflection(string className, string classLocalVariable, string methodName,
            bool isStaticMethod, string parameters, bool hasReturn);

        /// <summary>
        /// Visibility switches set once by the constructor and read by derived parsers through the
        /// protected getters.
        /// </summary>
        private readonly bool _processInternalMethods;

        private readonly bool _processProtectedMethods;

        private readonly bool _processPrivateMethods;

        /// <summary>
        /// Ordinal and case-insensitive, so type names are compared character by character without
        /// culture rules.
        /// </summary>
        internal const StringComparison Comparison = StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// Namespace given to every element of a generated project. Reading a project file instead
        /// uses whatever namespace its root element declares.
        /// </summary>
        protected static XNamespace XmlNamespace
        {
            get { return "http://schemas.microsoft.com/developer/msbuild/2003"; }
        }

        /// <summary>
        /// Tokens of the current file in source order, each also linked to its neighbours.
        /// CreateSourceWords fills it once per parse, and the cursor then walks it through
        /// CurrentSourceWord.
        /// </summary>
        private readonly List<SourceWord> _sourceWords;

        /// <summary>
        /// Open namespaces with the innermost on top. Each item already holds the fully dotted
        /// name, so only the top needs reading.
        /// </summary>
        private readonly Stack<NamespaceParseItem> _openedNamespaces;

        /// <summary>
        /// Open classes with the innermost on top. Properties, indexers and methods are added to
        /// the top class.
        /// </summary>
        private readonly Stack<ClassParseItem> _openedClasses;

        /// <summary>
        /// Includes seen so far anywhere in the file. They are never scoped to a block, and each
        /// ClassInfo created by OpenClass is given this list.
        /// </summary>
        private readonly List<string> _includes;

        /// <summary>
        /// Every class opened during the parse, outer classes before the classes nested in them.
        /// GetClasses returns this very list, so the next GetClasses call clears what an earlier
        /// caller received.
        /// </summary>
        private readonly List<ClassInfo> _classes;

        private string _sourceFile;

        /// <summary>
        /// Raw text of the file, kept so summaries can be rebuilt with their original wording and
        /// spacing.
        /// </summary>
        private string _sourceText;

        /// <summary>
        /// Pending summary text. The summary recogniser sets it, and the next class, property,
        /// indexer or method created takes it and resets it to null.
        /// </summary>
        private string _summary;

        /// <summary>
        /// Set by each GetClasses overload before parsing. ForceResetVariables does not clear it.
        /// </summary>
        private string _assemblyName;

        /// <summary>
        /// Index into _sourceText where the next summary search starts. It only moves forward, past
        /// each summary that matched, so summaries are paired with their raw text in file order.
        /// </summary>
        private int _sourceTextPosition;

        /// <summary>
        /// Cursor of the main loop, shared with derived recognisers. A recogniser that returns true
        /// must leave it past the words it consumed, or the same word is offered again. The loop
        /// moves it by one word only when every recogniser declines.
        /// </summary>
        protected SourceWord CurrentSourceWord { get; set; }

        private string CurrentNamespace
        {
            get { return (_openedNamespaces.Count == 0 ? null : _openedNamespaces.Peek().Namespace); }
        }

        /// <summary>
        /// Null outside any class. For a nested class it gives the full "+"-joined name.
        /// </summary>
        private string CurrentClassName
        {
            get
            {
                return (_openedClasses.Count == 0 ? null : _openedClasses.Peek().ClassInfo.ClassName);
            }
        }

        /// <summary>
        /// Set to true at the start of every parse. The protected setter lets derived recognisers
        /// change it as parsing goes on.
        /// </summary>
        protected bool IncludeCanBeFound { get; set; }

        protected bool ProcessInternalMethods
        {
            get { return _processInternalMethods; }
        }

        protected bool ProcessProtectedMethods
        {
            get { return _processProtectedMethods; }
        }

        protected bool ProcessPrivateMethods
        {
            get { return _processPrivateMethods; }
        }

        /// <summary>
        /// False when no class is open, so code at namespace level counts as not being inside an
        /// interface.
        /// </summary>
        protected bool CurrentClassIsInterface
        {
            get
            {
                return (_openedClasses.Count == 0) ? false : (_openedClasses.Peek().ClassInfo.IsInterface);
            }
                
        }

        /// <summary>
        /// The collections are created once here and are cleared, not replaced, between parses.
        /// </summary>
        public BaseParser(bool processInternalMethods, bool processProtectedMethods, bool processPrivateMethods)
        {

            _sourceWords = new List<SourceWord>();
            _openedNamespaces = new Stack<NamespaceParseItem>();
            _openedClasses = new Stack<ClassParseItem>();
            _includes = new List<string>();
            _classes = new List<ClassInfo>();

            _processInternalMethods = processInternalMethods;
            _processProtectedMethods = processProtectedMethods;
            _processPrivateMethods = processPrivateMethods;
        }

    
        /// <summary>
        /// Reads the file as Windows-1252 text. A failed read or an empty file gives an empty list
        /// rather than an exception. Otherwise the assembly name is looked up from a project file
        /// in the file's folder or above, and then the text is parsed.
        /// </summary>
        public List<ClassInfo> GetClasses(string sourceFile)
        {
            ForceResetVariables();
            string fileText;

            try
            {
                fileText = File.ReadAllText(sourceFile, Encoding.GetEncoding("windows-1252"));
            }
            catch
            {
                return _classes;
            }

            if (string.IsNullOrEmpty(fileText)) return _classes;

            _sourceFile = sourceFile;
            _assemblyName = GetAssemblyName(sourceFile);
            ParseSourceText(fileText);

            return _classes;
        }

        /// <summary>
        /// Parses text that has no file behind it. The source file stays null in every ClassInfo,
        /// and the caller's assembly name replaces the project search.
        /// </summary>
        public List<ClassInfo> GetClasses(string text, string assemblyName)
        {
            ForceResetVariables();
            _assemblyName = assemblyName;
            ParseSourceText(text);
            return _classes;
        }

        /// <summary>
        /// Lists the Compile items whose Include passes CheckIsSourceFile and resolves each against
        /// the project's folder; Path.Combine returns an Include that is already rooted unchanged.
        /// The root element's own namespace is used, so projects with or without the MSBuild
        /// namespace are read alike, and items lacking an Include are skipped.
        /// </summary>
        public virtual List<string> GetSourceFiles(string projectFile)
        {


            var projectDirectory = Path.GetDirectoryName(projectFile);

            XDocument document = LoadXmlDocument(projectFile);

            var xmlNamespace = document.Root.Name.Namespace;

            var files = from sourceFileElement in document.Descendants(xmlNamespace + "Compile")
                        where sourceFileElement.Attribute("Include") != null && CheckIsSourceFile(sourceFileElement.Attribute("Include").Value)
                        select Path.Combine(projectDirectory, sourceFileElement.Attribute("Include").Value);

            return files.ToList();

        }

        /// <summary>
        /// Returns the XML of a new test project that lists only the given files whose extension
        /// equals SourceExtension exactly. It returns null when no file qualifies. Each call gets a
        /// fresh project GUID.
        /// </summary>
        public string GenerateProjectFile(IEnumerable<String> sourceFiles)
        {

            List<string> files = sourceFiles.Where(s => Path.GetExtension(s) == SourceExtension).ToList();

            if (files.Any() == false) return null;

            var document = CreateProjectDocument(files);

            using (var stringWriter = new Utf8StringWriter())
            {
                document.Save(stringWriter);
                return stringWriter.GetStringBuilder().ToString();

            }
        }

        /// <summary>
        /// Builds the start of a test expression that applies the method's operator to the
        /// variable. Binary operators leave a trailing space for the operand, so Add with "target"
        /// gives "target + ". Increment and Decrement return a complete postfix expression, Index
        /// leaves the bracket open, and FalseBool and UnaryNot both negate with "!". Kinds with no
        /// case here, such as Negate or Not, give null.
        /// </summary>
        public virtual string GetOperatorCall(MethodInfo method, string variable)
        {
            switch (method.OperatorType)
            {
                case OperatorType.Add:
                    return string.Format("{0} + ", variable);

                case OperatorType.BitwiseAnd:
                    return string.Format("{0} & ", variable);

                case OperatorType.BitwiseOr:
                    return string.Format("{0} | ", variable);

                case OperatorType.Comma:
                    return string.Format("{0}, ", variable);

                case OperatorType.Decrement:
                    return string.Format("{0}--", variable);

                case OperatorType.Divide:
                    return string.Format("{0} / ", variable);

                case OperatorType.Equal:
                    return string.Format("{0} == ", variable);

                case OperatorType.ExclusiveOr:
                    return string.Format("{0} ^ ", variable);

                case OperatorType.FalseBool:
                    return string.Format("!{0} ", variable);

                case OperatorType.GreaterThan:
                    return string.Format("{0} > ", variable);

                case OperatorType.GreaterThanOrEqual:
                    return string.Format("{0} >= ", variable);

                case OperatorType.Increment:
                    return string.Format("{0}++", variable);

                case OperatorType.Index:
                    return string.Format("{0}[", variable);

                case OperatorType.LeftShift:
                    return string.Format("{0} << ", variable);

                case OperatorType.LessThan:
                    return string.Format("{0} < ", variable);

                case OperatorType.LessThanOrEqual:
                    return string.Format("{0} <= ", variable);

                case OperatorType.LogicalAnd:
                    return string.Format("{0} && ", variable);

                case OperatorType.LogicalOr:
                    return string.Format("{0} || ", variable);

                case OperatorType.Modulus:
                    return string.Format("{0} % ", variable);

                case OperatorType.Multiply:
                    return string.Format("{0} * ", variable);

                case OperatorType.RightShift:
                    return string.Format("{0} >> ", variable);

                case OperatorType.Subtract:
                    return string.Format("{0} - ", variable);

                case OperatorType.NotEqual:
                    return string.Format("{0} != ", variable);

                case OperatorType.UnaryNot:
                    return string.Format("!{0} ", variable);

                default:
                    return null;
            }
        }

        /// <summary>
        /// The base version returns the text unchanged; derived parsers may override it to reshape
        /// summary text.
        /// </summary>
        public virtual string ProcessSummaryText(string sourceText)
        {
            return sourceText;
        }

        /// <summary>
        /// Hook for derived parsers to clear their own state. It runs last in ForceResetVariables,
        /// after the base state is emptied.
        /// </summary>
        protected virtual void ResetVariables()
        {

            
        }

        /// <summary>
        /// Clears every piece of per-parse state so that one instance can parse many files in turn.
        /// </summary>
        private void ForceResetVariables()
        {
            _sourceWords.Clear();
            _openedNamespaces.Clear();
            _openedClasses.Clear();
            _includes.Clear();
            _classes.Clear();
            _sourceFile = null;
            _sourceText = null;
            _summary = null;
            _sourceTextPosition = 0;
            ResetVariables();
        }

        /// <summary>
        /// Turns raw text into a flat token list with a CRLF marker after each line that has
        /// tokens, so later steps can tell which token starts a line. Lines are split on CRLF or
        /// LF. Empty and whitespace-only lines leave nothing, not even a marker. For "  int x = 1;"
        /// the tokens are "int", "x", "=", "1;" and then the marker.
        /// </summary>
        private void ParseSourceText(string sourceText)
        {
            _sourceText = sourceText;
            var wordsList = new List<string>();
            string[] lines = sourceText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line)) continue;

                // Whole-line comments are dropped here, while summary lines are kept so
                // documentation can still be found.
                if(LineStartsWithANonSummaryComment(line))
                    continue;

                string[] split = line.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);

                if (split.Length > 0)
                {
                    wordsList.AddRange(split);
                    wordsList.Add("\r\n");
                }
            }

            ParseSourceWords(wordsList);
        }

        /// <summary>
        /// Trims first so that indented comments count. The summary prefix is tested first, so a
        /// summary line is kept even when its prefix also begins with the single-line prefix.
        /// </summary>
        private bool LineStartsWithANonSummaryComment(string line)
        {
            string newLine = line.Trim();

            if (newLine.StartsWith(SummaryComment)) return false;

            return newLine.StartsWith(SingleLineComment);

        }

        /// <summary>
        /// Builds the word chain, then runs the recogniser loop from the first word until the
        /// cursor runs off the end.
        /// </summary>
        private void ParseSourceWords(IList<string> words)
        {
            CreateSourceWords(PrepareWords(words));

            CurrentSourceWord = _sourceWords.Count == 0 ? null : _sourceWords[0];
            IncludeCanBeFound = true;

            // The first recogniser that claims the word ends the round. Summary is tried before
            // class, property and method, so the pending summary is set before they read it.
            // Includes and namespaces get first claim on every word.
            while (CurrentSourceWord != null)
            {
                if (TryParseCurrentSourceWordAsInclude()) continue;
                if (TryParseCurrentSourceWordAsNamespace()) continue;
                if (TryParseCurrentSourceWordAsSummary()) continue;
                if (TryParseCurrentSourceWordAsClass()) continue;
                if (TryParseCurrentSourceWordAsProperty()) continue;
                if (TryParseCurrentSourceWordAsMethod()) continue;
                
                //Must be last
                if (TryParseCurrentSourceWordAsNestedBlockBoundary()) continue;

                // No recogniser claimed the word, so it is skipped.
                CurrentSourceWord = CurrentSourceWord.Next;
            }
        }

        /// <summary>
        /// Builds one SourceWord per real token. The line markers are dropped, but each word
        /// records whether it followed one or is the very first. Each word is created with the last
        /// word so far as its predecessor. The flagging passes then run in order: comments and
        /// summaries first, while line starts are still the original ones, then ignored words,
        /// which can change line starts, then string literals.
        /// </summary>
        private void CreateSourceWords(IList<string> sourceWords)
        {
            for (int index = 0; index < sourceWords.Count; index++)
            {
                if (sourceWords[index] == "\r\n") continue;

                bool isFirstInLine = (index == 0 || sourceWords[index - 1] == "\r\n");
                SourceWord previous = _sourceWords.LastOrDefault();
                _sourceWords.Add(new SourceWord(sourceWords[index], isFirstInLine, previous));
            }

            ProcessComments();
            ProcessIgnoredSourceWords();
            ProcessStringLiterals();
        }

        /// <summary>
        /// Joins tokens first. Then, for each joined token, it collects the split words the token
        /// contains and cuts it on just those. Tokens containing none pass through untouched.
        /// </summary>
        private List<string> PrepareWords(IList<string> words)
        {
            var preparedWords = new List<string>();

            var preparedWordGroups = JoinSourceWords(words).Select(x => new

            {
                Word = x,

                SplitWords = (from splitWord in SplitWords
                              where x.Contains(splitWord)
                              select splitWord).ToList()

            });

            foreach (var wordGroup in preparedWordGroups)
            {
                if (wordGroup.SplitWords.Count == 0) preparedWords.Add(wordGroup.Word);
                else preparedWords.AddRange(SplitSourceWord(wordGroup.Word, wordGroup.SplitWords));
            }

            return preparedWords;
        }

        /// <summary>
        /// Makes one pass over the token queue for each join word, rotating the queue so the output
        /// stays in order. A pending group holds the last token and at most one line marker after
        /// it. A new token is appended to the pending one when the pending one ends with the join
        /// word or the new one starts with it, and any held marker is then dropped, so joins can
        /// span lines. Otherwise the pending token and its marker are flushed. With "." as a join
        /// word, "System", ".", "Text" become "System.Text".
        /// </summary>
        private IEnumerable<string> JoinSourceWords(IList<string> words)
        {
            // With fewer than two tokens nothing can be joined, so the input is returned as it is.
            if (words.Count < 2) return words;

            var joinedWords = new Queue<string>();
            foreach (string sourceWord in words) joinedWords.Enqueue(sourceWord);

            var joinedWordGroup = new List<string>();
            foreach (string joinWord in JoinWords)
            {
                // A fixed count, so each pass dequeues only the tokens present at its start while
                // its own output gathers behind them.
                int startCount = joinedWords.Count;

                for (int index = 0; index < startCount; index++)
                {
                    string joinedWord = joinedWords.Dequeue();

                    // A line marker passes straight through when nothing is pending. It is held
                    // after a lone pending token. A second marker in a row flushes the token and
                    // both markers, ending any chance of a join.
                    if (joinedWord == "\r\n")
                    {
                        switch (joinedWordGroup.Count)
                        {
                            case 0:
                                joinedWords.Enqueue(joinedWord);
                                break;

                            case 1:
                                joinedWordGroup.Add(joinedWord);
                                break;

                            case 2:
                                joinedWords.Enqueue(joinedWordGroup[0]);
                                joinedWords.Enqueue(joinedWordGroup[1]);
                                joinedWords.Enqueue(joinedWord);
                                joinedWordGroup.Clear();
                                break;
                        }

                        continue;
                    }

                    switch (joinedWordGroup.Count)
                    {
                        case 0:
                            {
                                joinedWordGroup.Add(joinedWord);
                                break;
                            }

                        case 1:
                            {
                                if (joinedWordGroup[0].EndsWith(joinWord) || joinedWord.StartsWith(joinWord))
                                {
                                    joinedWordGroup[0] = joinedWordGroup[0] + joinedWord;
                                }
                                else
                                {
                                    joinedWords.Enqueue(joinedWordGroup[0]);
                                    joinedWordGroup[0] = joinedWord;
                                }
                                break;
                            }

                        // A token and a held line marker are pending. Joining drops the marker,
                        // and not joining flushes both. Either way only one token stays pending.
                        case 2:
                            {
                                if (joinedWordGroup[0].EndsWith(joinWord) || joinedWord.StartsWith(joinWord))
                                {
                                    joinedWordGroup[0] = joinedWordGroup[0] + joinedWord;
                                }
                                else
                                {
                                    joinedWords.Enqueue(joinedWordGroup[0]);
                                    joinedWords.Enqueue(joinedWordGroup[1]);
                                    joinedWordGroup[0] = joinedWord;
                                }

                                joinedWordGroup.RemoveAt(1);
                                break;
                            }
                    }
                }

                // Flushes whatever is still pending at the end of the pass so that no token is
                // lost.
                foreach (string group in joinedWordGroup)
                {
                    joinedWords.Enqueue(group);
                }

                joinedWordGroup.Clear();
            }

            return joinedWords;
        }

        /// <summary>
        /// Cuts a token on each split word in turn, keeping the split word as a token between the
        /// pieces and dropping empty pieces. For "Foo(bar)" with "(" and ")" the result is "Foo",
        /// "(", "bar", ")". A piece that is itself a split word is never cut again, so if "==" were
        /// listed before "=", "==" would stay whole.
        /// </summary>
        private IEnumerable<string> SplitSourceWord(string sourceWord, IEnumerable<string> splitWords)
        {
            var splitWordQueue = new Queue<string>();
            splitWordQueue.Enqueue(sourceWord);

            foreach (string splitWord in splitWords)
            {
                int queueCount = splitWordQueue.Count;

                for (int index = 0; index < queueCount; index++)
                {
                    string splitWordQueueWord = splitWordQueue.Dequeue();
                    if (splitWords.Contains(splitWordQueueWord) || !splitWordQueueWord.Contains(splitWord))
                    {
                        splitWordQueue.Enqueue(splitWordQueueWord);
                        continue;
                    }

                    string[] splitLine = splitWordQueueWord.Split(new string[] { splitWord }, StringSplitOptions.None);
                    for (int splitLineIndex = 0; splitLineIndex < splitLine.Length; splitLineIndex++)
                    {
                        if (!string.IsNullOrEmpty(splitLine[splitLineIndex])) splitWordQueue.Enqueue(splitLine[splitLineIndex]);

                        if (splitLineIndex != splitLine.Length - 1) splitWordQueue.Enqueue(splitWord);
                    }
                }
            }

            return splitWordQueue;
        }

        /// <summary>
        /// Stores the summary carried by the current word as pending and moves the cursor past
        /// every consecutive summary word, so the whole block is consumed in one round.
        /// </summary>
        private bool TryParseCurrentSourceWordAsSummary()
        {
            if (CurrentSourceWord.IsSummary == false) return false;

            _summary = CurrentSourceWord.Summary;

            while (true)
            {
                CurrentSourceWord = CurrentSourceWord.Next;
                if (CurrentSourceWord == null) break;
                if (CurrentSourceWord.IsSummary == false) break;
            }

            return true;
        }

        protected abstract bool TryParseCurrentSourceWordAsInclude();

        protected abstract bool TryParseCurrentSourceWordAsNamespace();

        protected abstract bool TryParseCurrentSourceWordAsClass();

        protected abstract bool TryParseCurrentSourceWordAsNestedBlockBoundary();

        protected abstract bool TryParseSourceWordAsMultiLineComment(SourceWord sourceWord, out int endOfCommentOffset);

        protected abstract void ParseSourceWordAsStringLiteral(SourceWord sourceWord);

        protected abstract bool TryParseCurrentSourceWordAsProperty();

        protected abstract bool TryParseCurrentSourceWordAsMethod();

        /// <summary>
        /// Accepts a path whose extension equals SourceExtension exactly and whose name without
        /// extension differs from ProjectExtension.
        /// </summary>
        private bool CheckIsSourceFile(string file)
        {
            return Path.GetExtension(file) == SourceExtension && Path.GetFileNameWithoutExtension(file) != ProjectExtension;
        }

        /// <summary>
        /// Searches the source file's folder and then each parent for project files, loading each
        /// one. It returns the AssemblyName of the first project that lists the file. The loop
        /// stops when the path reaches the root, so the root folder itself is not searched. Any
        /// exception, such as an unreadable folder or malformed XML, abandons the whole search. A
        /// matching project with no AssemblyName element gives null.
        /// </summary>
        private string GetAssemblyName(string sourceFile)
        {
            try
            {
                var root = Path.GetPathRoot(sourceFile);
                var path = Path.GetDirectoryName(sourceFile);

                while (root != path)
                {
                    string[] fileEntries = Directory.GetFiles(path, "*" + ProjectExtension);

                    foreach (var fileEntry in fileEntries)
                    {
                        var projectDocument = LoadXmlDocument(fileEntry);
                        if (CheckContainsSourceFile(projectDocument, sourceFile))
                        {
                            return FindAssemblyName(projectDocument);
                        }
                    }

                    path = Directory.GetParent(path).FullName;
                }
            }
            catch
            {
            }

            // Reached when no project claims the file, when the search failed, or when the path
            // has no folder part. For "Foo.cs" the root and the folder are both empty strings, so
            // the loop never runs.
            return "Program";  //Guessing here
        }

        /// <summary>
        /// A DOCTYPE is skipped rather than processed, and with no resolver set nothing outside the
        /// file is fetched. The reader is disposed once the document is built.
        /// </summary>
        private static XDocument LoadXmlDocument(string file)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

            using (XmlReader reader = XmlReader.Create(file, settings))
            {
                return XDocument.Load(reader);
            }
        }

        protected abstract bool CheckSupportConst(string type);


        /// <summary>
        /// The order of the Add calls is the order of the elements in the output: main settings,
        /// the Debug and Release groups, references, the derived parser's imports, the compile
        /// list, and last the derived parser's final import.
        /// </summary>
        private XDocument CreateProjectDocument(IEnumerable<string> sourceFiles)
        {
            var declaration = new XDeclaration("1.0", "utf-8", null);
            var document = new XDocument(declaration);

            XElement projectElement = CreateProjectElement();
            projectElement.Add(CreateMainPropertyGroupElement());
            projectElement.Add(CreateDebugAnyCpuElement());
            projectElement.Add(CreateReleaseAnyCpuElement());
            projectElement.Add(CreateReferencesElement());
            AddImportElements(projectElement);
            projectElement.Add(CreateCompileElement(sourceFiles));
            AddImportElement(projectElement);

            document.Add(projectElement);
            return document;
        }

        /// <summary>
        /// The explicit xmlns attribute declares the MSBuild namespace as the default, so child
        /// elements in it are written without prefixes.
        /// </summary>
        private static XElement CreateProjectElement()
        {
            return new XElement(XmlNamespace + "Project",
                new XAttribute("ToolsVersion", "4.0"),
                new XAttribute("DefaultTargets", "Build"),
                new XAttribute("xmlns", XmlNamespace));
        }

        /// <summary>
        /// Every generated project is a class library named UnitTests that targets .NET Framework
        /// 4.8. The doubled braces in the format wrap the new upper-cased GUID in single braces.
        /// </summary>
        private static XElement CreateMainPropertyGroupElement()
        {
            Guid projectGuid = Guid.NewGuid();
            string projectId = projectGuid.ToString().ToUpper();

            return new XElement(XmlNamespace + "PropertyGroup",
                new XElement(XmlNamespace + "Configuration", new XAttribute("Condition", " '$(Configuration)' == '' "), "Debug"),
                new XElement(XmlNamespace + "Platform", new XAttribute("Condition", " '$(Platform)' == '' "), "AnyCPU"),
                new XElement(XmlNamespace + "ProjectGuid", string.Format("{{{0}}}", projectId)),
                new XElement(XmlNamespace + "OutputType", "Library"),
                new XElement(XmlNamespace + "RootNamespace", "UnitTests"),
                new XElement(XmlNamespace + "AssemblyName", "UnitTests"),
                new XElement(XmlNamespace + "TargetFrameworkVersion", "v4.8"),
                new XElement(XmlNamespace + "FileAlignment", "512"));
        }

        /// <summary>
        /// An instance method because the Add*Element hooks are virtual. The base hooks add
        /// nothing, so the group holds only the four fixed settings unless a derived parser adds
        /// the rest.
        /// </summary>
        private XElement CreateDebugAnyCpuElement()
        {
            string condition = " '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' ";

            var element = new XElement(XmlNamespace + "PropertyGroup",
                new XAttribute("Condition", condition),
                new XElement(XmlNamespace + "DebugSymbols", "true"),
                new XElement(XmlNamespace + "DebugType", "full"),
                new XElement(XmlNamespace + "Optimize", "false"),
                new XElement(XmlNamespace + "OutputPath", @"bin\Debug\"));

            AddDefineConstantsElement(element, "DEBUG;TRACE");
            AddErrorReportElement(element, "prompt");
            AddWarningLevelElement(element, "4");
            AddDefineDebugElement(element, "true");
            AddDefineTraceElement(element, "true");

            return element;
        }

        /// <summary>
        /// Same shape as the Debug group, but with pdb-only symbols, optimisation on, and only
        /// TRACE passed to the constants hook.
        /// </summary>
        private XElement CreateReleaseAnyCpuElement()
        {
            string condition = " '$(Configuration)|$(Platform)' == 'Release|AnyCPU' ";

            var element = new XElement(XmlNamespace + "PropertyGroup",
                new XAttribute("Condition", condition),
                new XElement(XmlNamespace + "DebugType", "pdbonly"),
                new XElement(XmlNamespace + "Optimize", "true"),
                new XElement(XmlNamespace + "OutputPath", @"bin\Release\"));

            AddDefineConstantsElement(element, "TRACE");
            AddErrorReportElement(element, "prompt");
            AddWarningLevelElement(element, "4");
            AddDefineDebugElement(element, "false");
            AddDefineTraceElement(element, "true");

            return element;
        }

        /// <summary>
        /// References are by assembly name only, with no hint path, so the build must locate
        /// nunit.framework on its own.
        /// </summary>
        private static XElement CreateReferencesElement()
        {
            return new XElement(XmlNamespace + "ItemGroup",
                new XElement(XmlNamespace + "Reference", new XAttribute("Include", "nunit.framework")),
                new XElement(XmlNamespace + "Reference", new XAttribute("Include", "System")));
        }

        /// <summary>
        /// One Compile item per file, with Include written exactly as given; duplicates are kept.
        /// </summary>
        private static XElement CreateCompileElement(IEnumerable<string> sourceFiles)
        {
            var compileElement = new XElement(XmlNamespace + "ItemGroup");

            foreach (string sourceFile in sourceFiles)
            {
                compileElement.Add(new XElement(XmlNamespace + "Compile", new XAttribute("Include", sourceFile)));
            }

            return compileElement;
        }

        /// <summary>
        /// Compares only the bare file name, as a case-sensitive substring of each Include value,
        /// so folders are not checked. Include "Lib\Foo.cs" matches source "C:\src\Foo.cs".
        /// </summary>
        private bool CheckContainsSourceFile(XDocument projectDocument, string sourceFile)
        {
            string sourceFileName = Path.GetFileName(sourceFile);
            XNamespace xmlNamespace = projectDocument.Root.Name.Namespace;

            IEnumerable<XElement> sourceElements = from sourceFileElement in projectDocument.Descendants(xmlNamespace + "Compile")
                                                   where sourceFileElement.Attribute("Include") != null 
                                                         && sourceFileElement.Attribute("Include").Value.Contains(sourceFileName)
                                                   select sourceFileElement;

            return sourceElements.Any();
        }

        /// <summary>
        /// Takes the first AssemblyName element anywhere in the project, whatever its condition,
        /// and gives null when there is none.
        /// </summary>
        private string FindAssemblyName(XDocument projectDocument)
        {
            XNamespace ns = projectDocument.Root.Name.Namespace;

            IEnumerable<string> assemblyName = from node in projectDocument.Descendants(ns + "AssemblyName") select node.Value;

            return assemblyName.FirstOrDefault();
        }

        /// <summary>
        /// Recovers a summary's original text from _sourceText for a run of summary tokens. It
        /// scans begin/end marker pairs from _sourceTextPosition and strips the markers and summary
        /// prefixes from the text between them. A pair is accepted when that text, with all
        /// whitespace removed, equals the tokens concatenated, so the match does not depend on how
        /// tokens were split or joined. If no pair matches, the result is null.
        /// </summary>
        private string GetSummaryText(List<string> summaryWords)
        {
            if (summaryWords.Count == 0) return null;

            for (int i = 0; i < summaryWords.Count; i++)
            {
                // The prefix is removed inside tokens as well, so the token side compares with raw
                // text that has the same prefix stripped.
                summaryWords[i] = summaryWords[i].Replace(SummaryComment, null);
            }

            int indexSummaryStart = _sourceTextPosition;

            while (indexSummaryStart < _sourceText.Length)
            {
                int indexSummaryBegin = _sourceText.IndexOf(SourceWordConstants.BeginSummary, indexSummaryStart);
                if (indexSummaryBegin == -1) return null;

                int indexSummaryEnd = _sourceText.IndexOf(SourceWordConstants.EndSummary, indexSummaryBegin);
                if (indexSummaryEnd == -1) return null;

                // A second begin marker before this end means the current begin has no end of its
                // own. The search restarts just after it, so the inner begin pairs with the end.
                if (_sourceText.IndexOf(SourceWordConstants.BeginSummary, indexSummaryBegin + 1, indexSummaryEnd - indexSummaryBegin) != -1)
                {
                    indexSummaryStart = indexSummaryBegin + SourceWordConstants.BeginSummary.Length;
                    continue;
                }

                string summarySource = _sourceText.Substring(indexSummaryBegin, indexSummaryEnd - indexSummaryBegin);
                summarySource = summarySource.Replace(SourceWordConstants.BeginSummary, null);
                summarySource = summarySource.Replace(SummaryComment, null);
                string summaryWordsSource = summarySource.Replace("\r\n", null);

                // A null separator array splits on any whitespace, so tabs and lone line feeds
                // left after the CRLF removal are discarded too.
                string[] sourceWords = summaryWordsSource.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                if (string.Join(string.Empty, sourceWords) == string.Join(string.Empty, summaryWords.ToArray()))
                {
                    _sourceTextPosition = indexSummaryEnd + SourceWordConstants.EndSummary.Length;

                    // The result comes from the raw lines, not the tokens, so spacing inside a
                    // line is kept; only line edges are trimmed and blank lines dropped. Lines "
                    // Adds two " and " numbers " become "Adds two numbers".
                    string[] lines = summarySource.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                    return string.Join(" ", lines.Select(x => x.Trim())
                        .Where(x => !string.IsNullOrEmpty(x))
                        .ToArray());
                }

                indexSummaryStart = indexSummaryEnd + SourceWordConstants.EndSummary.Length;
            }

            return null;
        }

        /// <summary>
        /// Drops tokens that are exactly the begin marker or the summary prefix before the
        /// comparison with the raw text.
        /// </summary>
        private string GetSummaryText(IList<SourceWord> summaryWords)
        {
            List<string> words = new List<string>();

            foreach (SourceWord summaryWord in summaryWords)
            {
                if (summaryWord.Word == SourceWordConstants.BeginSummary) continue;
                if (summaryWord.Word == SummaryComment) continue;

                words.Add(summaryWord.Word);
            }
            
            return GetSummaryText(words);
        }

        /// <summary>
        /// Walks the word list by index and flags comments and summaries in place. A word starting
        /// with the single-line prefix and followed directly by the begin marker starts a summary.
        /// Any other such word starts a plain comment that runs to the end of its line. Other words
        /// may begin a multi-line comment recognised by the derived parser, which reports how many
        /// words to skip.
        /// </summary>
        private void ProcessComments()
        {
            int index = 0;
            List<SourceWord> sourceWords;

            while (index < _sourceWords.Count)
            {
                if (_sourceWords[index].Word.StartsWith(SingleLineComment))
                {
                    if (_sourceWords[index].Next != null && _sourceWords[index].Next.Word == SourceWordConstants.BeginSummary)
                    {
                        sourceWords = new List<SourceWord>();
                        int i = index;
                        // The summary run ends at the end marker, or at the first word that starts
                        // a line without the summary prefix, such as the next line of code.
                        while (i < _sourceWords.Count)
                        {
                            if (_sourceWords[i].Word == SourceWordConstants.EndSummary) break;
                            if (_sourceWords[i].IsFirstInLine && _sourceWords[i].Word != SummaryComment) break;

                            sourceWords.Add(_sourceWords[i]);
                            i = i + 1;
                        }

                        // No end marker was found before the run stopped, so the collected words
                        // are flagged only as plain comments.
                        if (i == _sourceWords.Count || _sourceWords[i].Word != SourceWordConstants.EndSummary)
                        {
                            foreach (SourceWord word in sourceWords)
                            {
                                word.SetIsComment();
                            }

                            // The run stopped on its first word, which happens when the line opens
                            // with a plain comment rather than the summary prefix. Nothing was
                            // flagged, so the scan steps one word to keep moving.
                            if (i == index)
                            {
                                index = index + 1;
                            }
                            else
                            {
                                index = i;
                            }
                        }
                        else
                        {
                            // A complete summary. Every word of it, the end marker included,
                            // carries the same rebuilt text, which is null if no matching raw text
                            // was found.
                            string summary = GetSummaryText(sourceWords);

                            foreach (SourceWord word in sourceWords)
                            {
                                word.SetIsSummary(summary);
                            }

                            _sourceWords[i].SetIsSummary(summary);
                            index = i + 1;
                        }
                    }
                    else
                    {
                        // A plain comment: this word and the rest of its line are flagged, up to
                        // the next word that begins a line.
                        sourceWords = new List<SourceWord>();
                        int i = index;
                        while (i < _sourceWords.Count)
                        {
                            if (i != index && _sourceWords[i].IsFirstInLine) break;

                            sourceWords.Add(_sourceWords[i]);
                            i = i + 1;
                        }

                        foreach (SourceWord word in sourceWords)
                        {
                            word.SetIsComment();
                        }

                        index = i;
                    }
                }
                else
                {
                    int length;

                    //Find Multi-Line Comments
                    if (SupportMultiLineComment && TryParseSourceWordAsMultiLineComment(_sourceWords[index], out length))
                    {
                        index = index + length;
                    }
                    else
                    {
                         index = index + 1;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Flags exact matches of IgnoredWords. When an ignored word follows other words and ends
        /// its line, the next line's first word loses its line-start flag, so that line is read as
        /// a continuation. An ignored word alone on its line does not join lines.
        /// </summary>
        private void ProcessIgnoredSourceWords()
        {
            foreach (SourceWord sourceWord in _sourceWords)
            {
                if (IgnoredWords.Contains(sourceWord.Word))
                {
                    sourceWord.SetIsIgnored();

                    if (sourceWord.Next != null && sourceWord.Next.IsFirstInLine)
                    {
                        if (sourceWord.IsFirstInLine == false)
                        {
                            sourceWord.Next.IsFirstInLine = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offers every word, from the first along the Next links, to the derived parser so it can
        /// recognise string literals.
        /// </summary>
        private void ProcessStringLiterals()
        {
            SourceWord stringLiteral = _sourceWords.Count == 0 ? null : _sourceWords[0];
            while (stringLiteral != null)
            {
                if (stringLiteral is SourceWord)
                {
                    ParseSourceWordAsStringLiteral(stringLiteral);
                }
                stringLiteral = stringLiteral.Next;
            }
        }

        /// <summary>
        /// A getter alone gives ReadOnly, both accessors give ReadWrite, and a setter alone gives
        /// WriteOnly. With neither, the result is the enum's zero value.
        /// </summary>
        private static PropertyAccess GetPropertyAccess(bool hasGetter, bool hasSetter)
        {
            if (hasGetter == false)
            {
                if (hasSetter == false) return default(PropertyAccess);
            }
            else
            {
                if (hasSetter == false) return PropertyAccess.ReadOnly;
                return PropertyAccess.ReadWrite;
            }

            return PropertyAccess.WriteOnly;
        }

       

        protected void AddInclude(string include)
        {
            _includes.Add(include);
        }

        /// <summary>
        /// Nested declarations build on the enclosing name: opening "A" and then "B.C" inside it
        /// pushes "A.B.C".
        /// </summary>
        protected void OpenNamespace(string @namespace)
        {
            string textNamespace = ((CurrentNamespace == null) ? @namespace : CurrentNamespace + "." + @namespace);

            _openedNamespaces.Push(new NamespaceParseItem(textNamespace));
        }

        /// <summary>
        /// Nested classes are named with "+" after the enclosing class, the form reflection uses
        /// for nested types, so "Inner" inside "Outer" becomes "Outer+Inner". The class takes the
        /// current namespace, includes, pending summary, assembly name and source file. It is
        /// recorded in _classes and receives members until its block closes, and it consumes the
        /// summary.
        /// </summary>
        protected void OpenClass(bool isStaticOrShared, bool isAbstract, bool isInterface, bool isPartial, string className)
        {
            string fullClassName = ((CurrentClassName == null) ? className : CurrentClassName + "+" + className);
            var classInfo = new ClassInfo(CurrentNamespace, isStaticOrShared, isAbstract, isInterface, isPartial, _includes, _summary, fullClassName, _assemblyName, _sourceFile);

            _classes.Add(classInfo);
            _openedClasses.Push(new ClassParseItem(classInfo));

            _summary = null;
        }

        /// <summary>
        /// Does nothing when no class is open, and the pending summary is then kept for the next
        /// declaration. The value comes from GetValue, so array types and "?" are routed to
        /// GetDefaultNullValue.
        /// </summary>
        protected void AddProperty(bool isStaticOrShared, string name, string type, string signature, bool hasGetter, bool hasSetter)
        {
            PropertyInfo propertyInfo;
            if (_openedClasses.Count > 0)
            {
                var propertyAccess = GetPropertyAccess(hasGetter, hasSetter);
                propertyInfo = new PropertyInfo(isStaticOrShared, name, type, GetXsdType(type), GetValue(type), 
                    _summary, propertyAccess, signature);

                _openedClasses.Peek().ClassInfo.AddProperty(propertyInfo);

                _summary = null;
            }
        }

        /// <summary>
        /// Unlike AddProperty, this does not check for an open class, and Stack.Peek throws
        /// InvalidOperationException when none is open. The value comes straight from
        /// GetDefaultValue, without GetValue's routing for arrays and "?".
        /// </summary>
        protected void AddIndexer(IndexerType indexerType, string name, string type, string signature,
            string indexerNameFormatString, string testIndexerFormatString, bool hasGetter, bool hasSetter)
        {
            PropertyInfo propertyInfo;
            var propertyAccess = GetPropertyAccess(hasGetter, hasSetter);
            propertyInfo = new PropertyInfo(indexerType, name, type, GetXsdType(type), GetDefaultValue(type),
                _summary, propertyAccess, signature, indexerNameFormatString, testIndexerFormatString);

            _openedClasses.Peek().ClassInfo.AddProperty(propertyInfo);

            _summary = null;
        }

        /// <summary>
        /// Ignored outside a class, and the pending summary is then kept. MethodIndex numbers
        /// same-named methods in order of appearance: each takes the highest index so far plus one,
        /// so three "Add" overloads get 0, 1 and 2. sameClass compares the name with the owner's
        /// ClassName, which for a nested class is the "+"-joined name.
        /// </summary>
        protected void AddMethod(bool isStaticOrShared, bool isPublic, string name, string returnType, string signature, OperatorType operatorType, 
            IEnumerable<ParameterInfo> parameters)
        {
            if (_openedClasses.Count == 0) return;

            string value = GetValue(returnType);
            var owner = _openedClasses.Peek().ClassInfo;
            bool sameClass = (owner.ClassName == name);
            var lastMethod = owner.Methods.Where(method => method.Name == name).OrderByDescending(method => method.MethodIndex).FirstOrDefault();


            var methodIndex = lastMethod == null ? 0 : lastMethod.MethodIndex + 1;
            var methodInfo = new MethodInfo(isStaticOrShared, isPublic, sameClass, name, returnType,
                value, _summary, signature, methodIndex, operatorType);

            foreach (var methodInfoParameter in parameters)
            {
                methodInfo.AddParameter(methodInfoParameter);
            }

            owner.AddMethod(methodInfo);

            _summary = null;

        }

        /// <summary>
        /// An opening block is recorded on both the innermost class and the innermost namespace,
        /// where they exist.
        /// </summary>
        protected void OpenNestedBlock()
        {
            if (_openedClasses.Count > 0)
            {
                _openedClasses.Peek().OpenNestedBlock();
            }

            if (_openedNamespaces.Count > 0)
            {
                _openedNamespaces.Peek().OpenNestedBlock();
            }
        }

        /// <summary>
        /// The innermost class is closed first; if that ends the class, it is popped and the
        /// namespace is left untouched. Otherwise, including when no class is open, the close goes
        /// to the innermost namespace. That namespace is popped once it reports closed, which
        /// restores the enclosing namespace as CurrentNamespace.
        /// </summary>
        protected void CloseNestedBlock()
        {

            if (_openedClasses.Count > 0)
            {
                var classParseItem = _openedClasses.Peek();
                classParseItem.CloseNestedBlock();

                if (classParseItem.IsClosed)
                {
                    _openedClasses.Pop();
                    return;
                }
            }

            if (_openedNamespaces.Count > 0)
            {
                var namespaceParseItem = _openedNamespaces.Peek();
                namespaceParseItem.CloseNestedBlock();
                if (namespaceParseItem.IsClosed)
                {
                    _openedNamespaces.Pop();
                }
            }

        }

        /// <summary>
        /// A null or empty type gives null. A type ending in "]" after at least one other
        /// character, such as "int[]", or the bare type "?", goes to GetDefaultNullValue. Anything
        /// else goes to GetDefaultValue, including "int?", because only the exact string "?" is
        /// tested.
        /// </summary>
        protected string GetValue(string type)
        {
            if (string.IsNullOrEmpty(type)) return null;

            var match = new Regex("(.+\\])$").Match(type);
            bool isArray = match.Success;

            if (type == "?" || isArray)
            {
                return GetDefaultNullValue(type);
            }

            return GetDefaultValue(type);
        }

        /// <summary>
        /// Same routing as GetValue, but there is no empty check, so the type must not be null:
        /// Regex.Match throws ArgumentNullException on null.
        /// </summary>
        protected string GetMinValue(string type)
        {
            var match = new Regex("(.+\\])$").Match(type);
            bool isArray = match.Success;

            if (type == "?" || isArray)
            {
                return GetDefaultNullValue(type);
            }

            return GetMinValueImplementation(type);
        }

        /// <summary>
        /// Same routing, and the same non-null requirement, as GetMinValue.
        /// </summary>
        protected string GetMaxValue(string type)
        {
            var match = new Regex("(.+\\])$").Match(type);
            bool isArray = match.Success;

            if (type == "?" || isArray)
            {
                return GetDefaultNullValue(type);
            }

            return GetMaxValueImplementation(type);
        }

        protected abstract string GetXsdType(string type);

        protected abstract string GetDefaultValue(string type);

        protected abstract string GetDefaultNullValue(string type);

        protected abstract string GetMinValueImplementation(string type);

        protected abstract string GetMaxValueImplementation(string type);

        /// <summary>
        /// Gives "Operator" followed by the enum member's name for each listed kind, and null for
        /// any other kind.
        /// </summary>
        protected static string GetOperatorMethodName(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.Add:
                    return "OperatorAdd";

                case OperatorType.Decrement:
                    return "OperatorDecrement";

                case OperatorType.Divide:
                    return "OperatorDivide";

                case OperatorType.Equal:
                    return "OperatorEqual";

                case OperatorType.FalseBool:
                    return "OperatorFalseBool";

                case OperatorType.GreaterThan:
                    return "OperatorGreaterThan";

                case OperatorType.GreaterThanOrEqual:
                    return "OperatorGreaterThanOrEqual";

                case OperatorType.Increment:
                    return "OperatorIncrement";

                case OperatorType.Index:
                    return "OperatorIndex";

                case OperatorType.LeftShift:
                    return "OperatorLeftShift";

                case OperatorType.LessThan:
                    return "OperatorLessThan";

                case OperatorType.LessThanOrEqual:
                    return "OperatorLessThanOrEqual";

                case OperatorType.LogicalAnd:
                    return "OperatorLogicalAnd";

                case OperatorType.LogicalOr:
                    return "OperatorLogicalOr";

                case OperatorType.Modulus:
                    return "OperatorModulus";

                case OperatorType.Multiply:
                    return "OperatorMultiply";

                case OperatorType.Negate:
                    return "OperatorNegate";

                case OperatorType.UnaryNegation:
                    return "OperatorUnaryNegation";

                case OperatorType.UnaryPlus:
                    return "OperatorUnaryPlus";

                case OperatorType.BitwiseAnd:
                    return "OperatorBitwiseAnd";

                case OperatorType.BitwiseOr:
                    return "OperatorBitwiseOr";

                case OperatorType.Comma:
                    return "OperatorComma";

                case OperatorType.ExclusiveOr:
                    return "OperatorExclusiveOr";

                case OperatorType.NotEqual:
                    return "OperatorNotEqual";

                case OperatorType.Not:
                    return "OperatorNot";

                case OperatorType.RightShift:
                    return "OperatorRightShift";

                case OperatorType.Subtract:
                    return "OperatorSubtract";

                case OperatorType.Assign:
                    return "OperatorAssign";

                case OperatorType.Cast:
                    return "OperatorCast";

                case OperatorType.GetItem:
                    return "OperatorGetItem";

                case OperatorType.Is:
                    return "OperatorIs";

                case OperatorType.Len:
                    return "OperatorLen";

                case OperatorType.Pos:
                    return "OperatorPos";

                case OperatorType.RightShiftAssign:
                    return "OperatorRightShiftAssign";

                case OperatorType.SetItem:
                    return "OperatorSetItem";

                case OperatorType.Truth:
                    return "OperatorTruth";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Property-group hooks that the Debug and Release builders call with that configuration's
        /// values. The base versions add nothing.
        /// </summary>
        protected virtual void AddDefineConstantsElement(XElement parent, string value)
        {

        }

        protected virtual void AddErrorReportElement(XElement parent, string value)
        {

        }
        protected virtual void AddWarningLevelElement(XElement parent, string value)
        {

        }
        protected virtual void AddDefineDebugElement(XElement parent, string value)
        {

        }
        protected virtual void AddDefineTraceElement(XElement parent, string value)
        {

        }

        /// <summary>
        /// Called after the compile item group, so whatever it adds ends the project.
        /// </summary>
        protected abstract void AddImportElement(XElement parent);

        /// <summary>
        /// Removes the brackets of an escaped name, e.g. [Integer]
        /// </summary>
        internal static string Unbrace(string word)
        {
            // Every leading "[" and every trailing "]" is removed, paired or not, so "[[Integer]]"
            // and "Integer]" both give "Integer".
            return word.TrimStart('[').TrimEnd(']');
        }

        /// <summary>
        /// True if the type is the named type, with or without its namespace
        /// </summary>
        internal static bool LooksLike(string type, string name)
        {
            // Case-insensitive, and a namespace prefix must end in ".", so "System.Int32" and
            // "int32" match "Int32" but "MyInt32" does not.
            return type.Equals(name, Comparison) || type.EndsWith("." + name, Comparison);
        }

        /// <summary>
        /// Called before the compile item group. The base version adds nothing.
        /// </summary>
        protected virtual void AddImportElements(XElement parent)
        {

        }


    }
}
