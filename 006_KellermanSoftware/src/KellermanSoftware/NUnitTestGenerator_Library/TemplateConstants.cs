/*
 * Lists the tag strings a test template may contain, each one the tag name wrapped in dollar
 * signs. Because the values are const, they are compiled into any code that uses them, so renaming
 * a tag also means changing the template text that contains it. Several tags share names with
 * members of MethodInfo, ParameterInfo and PropertyInfo, such as MethodIndex, ParameterNullValue,
 * PropertyAccess and XsdType.
 */
namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// The tags of a test template: each stands as $Name$ in the template text and is replaced on generation.
    /// The Begin/End marks and Includes stand behind a single line comment of the language, e.g. //$BeginMethods$
    /// </summary>
    static class TemplateConstants
    {
        public const string AssemblyEnglishName = "$AssemblyEnglishName$";
        public const string AssemblyName = "$AssemblyName$";
        /// <summary>
        /// Begin and End tags come in pairs for help, methods, parameters and properties; the two
        /// strings in each pair differ only in that prefix.
        /// </summary>
        public const string BeginHelp = "$BeginHelp$";
        public const string EndHelp = "$EndHelp$";
        public const string BeginMethods = "$BeginMethods$";
        public const string EndMethods = "$EndMethods$";
        public const string BeginParameters = "$BeginParameters$";
        public const string EndParameters = "$EndParameters$";
        public const string BeginProperties = "$BeginProperties$";
        public const string EndProperties = "$EndProperties$";
        public const string ClassEnglishName = "$ClassEnglishName$";
        public const string ClassLocalVariableName = "$ClassLocalVariableName$";
        public const string ClassName = "$ClassName$";
        public const string ClassSummary = "$ClassSummary$";
        public const string ClassVariableName = "$ClassVariableName$";
        public const string CompanyName = "$CompanyName$";
        public const string Const = "$Const$";
        /// <summary>
        /// The long and short date and time tags are separate strings, so a template can use either
        /// form.
        /// </summary>
        public const string DateLong = "$DateLong$";
        public const string DateShort = "$DateShort$";
        public const string ExpectedDefinition = "$ExpectedDefinition$";
        public const string ExpectedReturn = "$ExpectedReturn$";
        public const string ExpectedValue = "$ExpectedValue$";
        public const string FileName = "$FileName$";
        public const string Includes = "$Includes$";
        public const string MethodEnglishName = "$MethodEnglishName$";
        public const string MethodIndex = "$MethodIndex$";
        public const string MethodName = "$MethodName$";
        public const string MethodSignature = "$MethodSignature$";
        public const string MethodSummary = "$MethodSummary$";
        public const string Namespace = "$Namespace$";
        public const string ParameterMaxValue = "$ParameterMaxValue$";
        public const string ParameterMinValue = "$ParameterMinValue$";
        public const string ParameterName = "$ParameterName$";
        public const string ParameterNullValue = "$ParameterNullValue$";
        public const string ParameterType = "$ParameterType$";
        public const string ParameterValue = "$ParameterValue$";
        /// <summary>
        /// ParametersValues differs from ParameterValue by a single letter, and the two are
        /// separate tags.
        /// </summary>
        public const string ParametersValues = "$ParametersValues$";
        public const string Project = "$Project$";
        public const string PropertyAccess = "$PropertyAccess$";
        public const string PropertyEnglishName = "$PropertyEnglishName$";
        public const string PropertyName = "$PropertyName$";
        public const string PropertySignature = "$PropertySignature$";
        public const string PropertySummary = "$PropertySummary$";
        public const string PropertyType = "$PropertyType$";
        /// <summary>
        /// Results and ResultsDefinition, like ExpectedReturn and ExpectedDefinition, are distinct
        /// tags.
        /// </summary>
        public const string Results = "$Results$";
        public const string ResultsDefinition = "$ResultsDefinition$";
        public const string ReturnType = "$ReturnType$";
        public const string TimeLong = "$TimeLong$";
        public const string TimeShort = "$TimeShort$";
        public const string UserName = "$UserName$";
        public const string XsdType = "$XsdType$";
        public const string Year = "$Year$";
    }
}
