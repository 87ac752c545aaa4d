/*
 * Scans a C# source file line by line with plain string matching and builds ClassInfo objects
 * holding the public properties, methods and constructors it finds, each with the one-line XML
 * summary that came before it. GetClasses keeps state across lines: the current namespace, the
 * last class and property seen, a pending summary, and a method declaration still being gathered
 * over several lines. Each member found is added to the last public class seen. Method lines go to
 * ParseMethod, which splits out the return type, name and signature and then calls ParseParameters
 * to fill the parameter list. Any "using" directives are gathered into one list that every class
 * receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using KellermanSoftware.Common;

namespace KellermanSoftware.NUnitTestGenerator
{
    /// <summary>
    /// Parses C# code
    /// </summary>
    public class ParseCSharp : BaseParser
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ParseCSharp()
        {
            // Settings for the base parser; LineComment is also the marker GetClasses uses to cut
            // trailing comments off code lines.
            Extension = ".cs";
            LineComment = "//";
            ResultsDefinition = "Results_";
            ExpectedDefinition = "Expected_";
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns the classes the file contains.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>List of Classes in this file</returns>
        public override List<ClassInfo> GetClasses(String path)
        {
            // One list shared by reference by every class found, so a using line read after a
            // class declaration still appears in that class's Includes.
            List<String> includes = new List<String>();
            List<ClassInfo> classes = new List<ClassInfo>();

            // The last public class seen; members are added to it until the next class line, and
            // while it is null no members are recorded.
            ClassInfo privateClass = null;
            // The last property found, kept so that accessor lines written on their own lines can
            // update it.
            PropertyInfo property = null;
            string currentNameSpace = string.Empty;

            // Splitting on '\n' leaves a trailing '\r' on Windows line endings, which the Trim
            // below removes.
            string[] lines = File.ReadAllText(path, Encoding.Default).Split('\n');

            // Non-empty while a method declaration spans several lines; it holds the text gathered
            // so far.
            string methodDeclaration = string.Empty;
            // Modifiers skipped when looking for the first word of a declaration, which is taken
            // as its type.
            string[] wordsToExclude = new string[] { "public", "static", "virtual", "override", "new", "sealed", "abstract" };

            // Set by a "<summary>" line without its closing tag, so the next line is read as the
            // summary text.
            bool inSummary = false;
            // Summary waiting for the next class, property or method; each of these takes it and
            // clears it.
            string currentSummaryTag = string.Empty;

            for (int i = 0; i < lines.Length; i++)
            {
                string finalLine = lines[i].Trim();
                // Normalizes spacing so tests such as "public " match; a single pass turns four
                // spaces into two, not one.
                finalLine = finalLine.Replace("\t", " ");
                finalLine = finalLine.Replace("  ", " ");
                // Joins "Foo (int a)" into "Foo(int a)", which the constructor test in ParseMethod
                // needs.
                finalLine = finalLine.Replace(" (", "(");

                //The line after the start of a summary holds its text
                if (inSummary)
                {
                    // Cleared before anything else, so only the one line right after "<summary>"
                    // is kept. Further summary lines are "///" lines and get skipped below.
                    inSummary = false;

                    // A summary whose next line is already "</summary>" stays empty.
                    if (finalLine.IndexOf("</summary>") >= 0)
                        continue;

                    // Unlike the one-line case below, this text is not escaped.
                    currentSummaryTag = StringUtil.StringAfter(finalLine, "///").Trim();
                    continue;
                }

                // Greater than zero, not zero or more, so "<summary>" must follow something such
                // as "///" on the line.
                if (finalLine.IndexOf("<summary>") > 0)
                {
                    if (finalLine.Contains("</summary>") == false)
                    {
                        inSummary = true;
                        currentSummaryTag = string.Empty;
                        continue;
                    }

                    // Example: "/// <summary>Adds a<b</summary>" gives "Adds a<b", which the next
                    // two lines escape to "Adds a&lt;b".
                    currentSummaryTag = StringUtil.StringBetween(finalLine, "<summary>", "</summary>").Trim();
                    currentSummaryTag = currentSummaryTag.Replace("<", "&lt;");
                    currentSummaryTag = currentSummaryTag.Replace(">", "&gt;");
                    continue;
                }

                //Method declaration spread over several lines
                if (methodDeclaration.Length > 0)
                {
                    // Cuts a trailing comment off the continuation line before it is appended.
                    if (finalLine.IndexOf(LineComment) > 0)
                    {
                        finalLine = finalLine.Substring(0, finalLine.IndexOf(LineComment));
                    }

                    methodDeclaration = methodDeclaration + finalLine + " ";

                    // The first ")" ends the gathering; privateClass is set here because gathering
                    // only starts in the method branch below, which requires a class.
                    if (methodDeclaration.IndexOf(")") > 0)
                    {
                        methodDeclaration = methodDeclaration.Trim();
                        MethodInfo method = ParseMethod(privateClass, methodDeclaration, wordsToExclude, currentSummaryTag);
                        currentSummaryTag = string.Empty;
                        privateClass.Methods.Add(method);
                        methodDeclaration = string.Empty;
                    }

                    continue;
                }

                // Lines with a "//" somewhere are either skipped whole or cut at the marker.
                if (finalLine.Contains(LineComment))
                {
                    // Doc comment lines and any line with a quote are skipped whole, so a "//"
                    // inside a string literal never cuts the line.
                    if (finalLine.Contains("///") || finalLine.Contains("\""))
                    {
                        continue;
                    }

                    //Remove the trailing comment
                    finalLine = finalLine.Substring(0, finalLine.IndexOf(LineComment));
                }

                // Any line with "#", such as #region or #if, is skipped.
                if (finalLine.Contains("#"))
                {
                    continue;
                }

                //Get the namespace
                if (finalLine.Contains("namespace "))
                {
                    // The second space-separated word: "namespace A.B" gives "A.B".
                    currentNameSpace = finalLine.Split(' ')[1];
                    continue;
                }

                // Example: "public class Foo : Bar" gives "Foo : Bar" after "class ", then "Foo
                // Bar" once the colon is a space, then "Foo" before the first space.
                if (finalLine.Contains("class ") && finalLine.IndexOf("public ") >= 0)
                {
                    privateClass = new ClassInfo();
                    privateClass.IsStaticOrShared = finalLine.IndexOf("static ") >= 0;

                    privateClass.ClassName = StringUtil.StringAfter(finalLine, "class ");
                    //Remove the inheritance
                    privateClass.ClassName = privateClass.ClassName.Replace(":", " ");
                    privateClass.ClassName = StringUtil.StringBefore(privateClass.ClassName, " ");

                    privateClass.AssemblyName = Common.GetAssemblyNameForClass(path);
                    // Every class gets the same includes list instance.
                    privateClass.Includes = includes;

                    if (currentNameSpace.Length == 0)
                    {
                        // Placeholder namespace when no namespace line came before the class.
                        privateClass.NameSpace = "YourNameSpace";
                    }
                    else
                    {
                        privateClass.NameSpace = currentNameSpace;
                    }

                    privateClass.ClassSummary = currentSummaryTag;
                    currentSummaryTag = string.Empty;

                    classes.Add(privateClass);
                    continue;
                }

                //Parse to see if this is a property
                if (privateClass != null
                    && finalLine.Contains("public ")
                    && finalLine.IndexOf("(") < 0
                    && finalLine.IndexOf(" event ") < 0
                    && finalLine.IndexOf("\"") < 0
                    && (finalLine.IndexOf("{") < 0 || IsGetter(finalLine) || IsSetter(finalLine)))
                {
                    // Reached for public lines with no parenthesis, event or quote, and either no
                    // "{" at all, as when the accessors follow on later lines, or a get or set on
                    // the same line.
                    property = new PropertyInfo();

                    //Generic types
                    if (finalLine.Contains("<") && finalLine.Contains(">"))
                    {
                        // Example: "public Dictionary<string, int> Map { get; }" has first word
                        // "Dictionary<string,", whose part before "<" is "Dictionary", joined with
                        // the text between the first "<" and ">" to give "Dictionary<string,
                        // int>".
                        property.PropertyType = String.Concat(GetFirstWord(finalLine, wordsToExclude).Split('<')[0], "<",
                            StringUtil.StringBetween(finalLine, "<", ">"), ">");
                    }
                    else
                    {
                        property.PropertyType = GetFirstWord(finalLine, wordsToExclude);
                    }

                    if (finalLine.IndexOf("this[") < 0 && finalLine.IndexOf("this [") < 0)
                    {
                        // A line without "this[" is a plain property. Example: "public int Count {
                        // get; }" gives " Count { get; }" after the type and "Count" before the
                        // "{".
                        property.PropertyName = StringUtil.StringBefore(StringUtil.StringAfter(finalLine, property.PropertyType), "{").Trim();
                    }
                    //Example: public string this[int Index]
                    else if (finalLine.IndexOf("[int ") > 0)
                    {
                        // Integer-keyed indexer, recorded under the name "item".
                        property.IndexerType = eIndexerType.Integer;

                        property.PropertyName = "item";
                    }
                    //Example: public string this[string Index]
                    else if (finalLine.Trim().IndexOf("[string ") > 0)
                    {
                        property.IndexerType = eIndexerType.String;

                        property.PropertyName = "item";
                    }
                    else
                    {
                        // Indexers keyed by other types are dropped; clearing property stops the
                        // accessor lines that follow from being added to the previous property.
                        property = null;
                        continue;
                    }

                    property.IsStaticOrShared = finalLine.IndexOf("static ") >= 0;

                    // A getter on the same line counts unless it is "private get"; accessors on
                    // later lines are handled by the next branch.
                    property.CanRead = IsGetter(finalLine) && finalLine.Contains("private get") == false;

                    property.CanWrite = IsSetter(finalLine) && finalLine.Contains("private set") == false;

                    property.PropertySummary = currentSummaryTag;

                    // Drops the other modifiers: "public static int Count { get; }" gives "public
                    // int Count { get; }".
                    property.PropertySignature = String.Concat("public ", property.PropertyType, StringUtil.StringAfter(finalLine, property.PropertyType));

                    currentSummaryTag = string.Empty;
                    privateClass.Properties.Add(property);
                    continue;
                }

                //Accessors on their own lines belong to the last property
                if (property != null && (IsGetter(finalLine) || IsSetter(finalLine)))
                {
                    // Any "private" on the line, as in "private set;", leaves the flag unchanged.
                    if (IsGetter(finalLine) && finalLine.Contains("private") == false)
                    {
                        property.CanRead = true;
                    }

                    if (IsSetter(finalLine) && finalLine.Contains("private") == false)
                    {
                        property.CanWrite = true;
                    }

                    continue;
                }

                // Method and constructor lines must start with "public" and hold "(", and they
                // exclude anonymous delegates, event hookups, events and operators; a line ending
                // in ";" counts only when it is abstract.
                if (privateClass != null
                    && finalLine.StartsWith("public")
                    && finalLine.IndexOf("(") > 0
                    && finalLine.IndexOf("delegate(") < 0
                    && (finalLine.EndsWith(";") == false || finalLine.IndexOf("abstract ") >= 0)
                    && finalLine.IndexOf("+=") < 0
                    && finalLine.IndexOf(" event ") < 0
                    && finalLine.IndexOf(" operator ") < 0)
                {
                    // With the closing parenthesis on the same line the declaration is parsed at
                    // once; otherwise it is gathered over the following lines.
                    if (finalLine.IndexOf(")") >= 0)
                    {
                        MethodInfo method = ParseMethod(privateClass, finalLine, wordsToExclude, currentSummaryTag);
                        currentSummaryTag = string.Empty;

                        privateClass.Methods.Add(method);
                        continue;
                    }

                    //The declaration goes on in the next lines
                    methodDeclaration = finalLine.Trim() + " ";
                    continue;
                }

                // Requiring the ";" keeps "using (...)" statement lines out of the includes.
                if (finalLine.StartsWith("using ") && finalLine.EndsWith(";"))
                {
                    includes.Add(finalLine);
                }
            }

            return classes;
        }

        /// <summary>
        /// Parses a C# method declaration line
        /// </summary>
        private MethodInfo ParseMethod(ClassInfo myClass, string line, string[] wordsToExclude, string summaryLine)
        {
            //Ignore everything after the {
            line = line.Split('{')[0];

            MethodInfo method = new MethodInfo();
            // Static is found anywhere in the text before the first "{".
            method.IsStaticOrShared = line.IndexOf("static ") >= 0;

            // Uses a shorter modifier list than return types do: "public Foo(int a)" gives
            // "Foo(int", cut at "(" to "Foo".
            string firstWord = GetFirstWord(line, new string[] { "public", "static", "virtual", "override" }).Split('(')[0].Trim();

            // The " Foo(" test keeps "public Foo Create()", whose first word is also the class
            // name, from being taken as a constructor.
            if (firstWord == myClass.ClassName && line.Contains(" " + myClass.ClassName + "("))
            {
                //Constructor
                method.IsConstructor = true;

                method.ReturnType = "void";

                method.MethodName = myClass.ClassName;

                // The signature starts at the class name: "Foo(int a)".
                method.MethodSignature = line.Substring(line.IndexOf(myClass.ClassName));

                //Remove the call to the base constructor
                if (method.MethodSignature.IndexOf(":") > 0)
                {
                    // Example: "Foo(int a) : base(a)" is cut to "Foo(int a) ", which drops the
                    // base call.
                    method.MethodSignature = method.MethodSignature.Substring(0, method.MethodSignature.IndexOf(":"));
                }
            }
            else
            {
                // First word after the modifiers, such as "int" in "public static int Add(int a,
                // int b)".
                method.ReturnType = GetFirstWord(line, wordsToExclude);

                //Generic return types that contain a space, like Dictionary<string, int>
                if (method.ReturnType.Contains("<") && method.ReturnType.Contains(">") == false)
                {
                    // Example: "public Dictionary<string, int> Get()" has first word
                    // "Dictionary<string,"; the text after ">" is " Get()", and the text between
                    // the two, " int>", is appended to give "Dictionary<string, int>".
                    string afterReturnType = StringUtil.StringAfter(line, ">");
                    afterReturnType = afterReturnType.Substring(afterReturnType.IndexOf(' '));

                    method.ReturnType = method.ReturnType + StringUtil.StringBetween(line, method.ReturnType, afterReturnType);
                }

                // Keeps the type as written, because the name and signature are found by searching
                // the line for it after ReturnType may have become "object".
                string returnType = method.ReturnType;

                //Generic type parameters such as T or T[]
                if (method.ReturnType.Length == 1 || method.ReturnType.Replace("[]", string.Empty).Length == 1)
                {
                    // A single letter such as T, or T[], is taken as a generic type parameter.
                    method.ReturnType = "object";
                }

                // The text after the return type up to "(", for example "Add".
                method.MethodName = StringUtil.StringBefore(StringUtil.GetAllWordsAfterCurrentWord(line, returnType), "(");

                if (method.MethodName.Contains("<") && method.MethodName.Contains(">"))
                {
                    method.IsGenericMethod = true;
                }

                // Example: "int Add(int a, int b)".
                method.MethodSignature = line.Substring(line.IndexOf(returnType));
            }

            method.MethodSummary = summaryLine;

            //Load any parameters
            ParseParameters(method);

            return method;
        }

        /// <summary>
        /// Load the Method's parameters from the method signature
        /// </summary>
        /// <param name="method"></param>
        private void ParseParameters(MethodInfo method)
        {
            // Counts of "<" and ">" in the current parameter; a comma ends the parameter only when
            // they are equal.
            int openCount = 0;
            int closeCount = 0;
            string cleanParameter = string.Empty;

            //The trailing comma ends the last parameter like all the others
            string cleanSignature = StringUtil.StringBetween(method.MethodSignature, "(", ")") + ",";

            //Hide the commas of multi dimensional arrays
            if (cleanSignature.IndexOf("[,") >= 0)
            {
                // Builds "[,]" up to "[,,,,,]" for two to six dimensions; their commas become ";"
                // and stay so in the stored type, such as "int[;] grid" giving the type "int[;]".
                for (int dimensions = 2; dimensions <= 6; dimensions++)
                {
                    string arrayBrackets = "[".PadRight(dimensions, ',') + "]";
                    cleanSignature = cleanSignature.Replace(arrayBrackets, arrayBrackets.Replace(",", ";"));
                }
            }

            for (int i = 0; i < cleanSignature.Length; i++)
            {
                string theChar = cleanSignature.Substring(i, 1);

                cleanParameter += theChar;

                //Ignore generic commas
                if (openCount == closeCount && theChar.Contains(","))
                {
                    //We found a valid parameter
                    cleanParameter = cleanParameter.TrimEnd(',').Trim();

                    // Empty when there are no parameters, since "()" leaves only the added comma.
                    if (string.IsNullOrEmpty(cleanParameter) == false)
                    {
                        ParameterInfo parameterInfo = new ParameterInfo(Extension);

                        //Examples
                        //ref SomeType parameterName
                        //out SomeType parameterName
                        string firstWord = cleanParameter.Split(' ')[0];

                        // Example: "out int count" gives Reference "out ", name "count" and type
                        // "int".
                        if (firstWord == "ref" || firstWord == "out")
                        {
                            parameterInfo.Reference = firstWord + " ";
                            parameterInfo.ParameterName = cleanParameter.Substring(cleanParameter.LastIndexOf(' ') + 1).Trim();
                            parameterInfo.ParameterType = StringUtil.StringBetween(cleanParameter, parameterInfo.Reference, " " + parameterInfo.ParameterName).Trim();
                        }
                        else
                        {
                            // Example: "Dictionary<string, int> map" gives name "map" and type
                            // "Dictionary<string, int>", its inner comma having been kept by the
                            // counts.
                            parameterInfo.ParameterName = cleanParameter.Substring(cleanParameter.LastIndexOf(' ') + 1).Trim();
                            parameterInfo.ParameterType = StringUtil.StringBefore(cleanParameter, " " + parameterInfo.ParameterName).Trim();
                        }

                        // A lone word is taken as the type, and the name is set to "unknown".
                        if (parameterInfo.ParameterType.Length == 0)
                        {
                            //Param type missing
                            parameterInfo.ParameterType = parameterInfo.ParameterName;
                            parameterInfo.ParameterName = "unknown";
                        }

                        //Generic type parameters such as T or List<T>
                        if (parameterInfo.ParameterType.Length == 1
                            || StringUtil.StringBetween(parameterInfo.ParameterType, "<", ">").Length == 1)
                        {
                            // Single-letter types such as "T", or generics with a one-letter
                            // argument such as "List<T>", become "object"; "List<int>" keeps its
                            // type.
                            parameterInfo.ParameterType = "object";
                        }

                        method.Parameters.Add(parameterInfo);
                    }

                    // The counts start again for each parameter.
                    openCount = 0;
                    closeCount = 0;
                    cleanParameter = string.Empty;
                }
                else if (theChar == "<")
                {
                    openCount++;
                }
                else if (theChar == ">")
                {
                    closeCount++;
                }
            }
        }

        /// <summary>
        /// Returns true if this line is a get accessor for a property
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private bool IsGetter(string line)
        {
            //Handle condensed accessor
            //Example public int MyProperty { get; }
            return line.Contains("get;") || line.Contains("get") && line.Contains("{") || line.Contains("get =>");
        }

        /// <summary>
        /// Returns true if this line is a set accessor for a property
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private bool IsSetter(string line)
        {
            //Handle condensed accessor
            //Example public int MyProperty { set; }
            return line.Contains("set;") || line.Contains("set {") || line.Contains("set{") || line.Contains("set =>");
        }

        /// <summary>
        /// Returns the first word of the line that is not one of the words to exclude
        /// </summary>
        private static string GetFirstWord(string line, string[] wordsToExclude)
        {
            // Splits on single spaces; the empty entries left by repeated spaces are skipped.
            foreach (string word in line.Split(' '))
            {
                if (word.Length > 0 && Array.IndexOf(wordsToExclude, word) < 0)
                    return word;
            }

            // Empty when the line is empty or every word is excluded.
            return string.Empty;
        }

        #endregion

    }
}
