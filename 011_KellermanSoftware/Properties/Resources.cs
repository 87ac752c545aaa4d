namespace KellermanSoftware.NUnitTestGenerator.Properties
{
    /// <summary>
    /// The program's texts (product name and code, trial days, contacts, dialog texts)
    /// </summary>
    internal static class Resources
    {
        internal static string ProductName { get { return "NUnit Test Generator"; } }
        /// <summary>Licence product code; {0} is the major version</summary>
        internal static string ProductCode { get { return "NUNITTESTGENERATOR-V{0}"; } }
        internal static string TrialDays { get { return "30"; } }
        internal static string CompanyName { get { return "Kellerman Software"; } }
        internal static string SalesEmail { get { return "sales@vendor.example"; } }
        internal static string SalesPhone { get { return "555-0100"; } }
        internal static string SupportEmail { get { return "support@vendor.example"; } }
        internal static string WebSite { get { return "https://vendor.example/"; } }
        internal static string ChooseFilesTitle { get { return "Choose source or project files"; } }
        internal static string FilesFilter { get { return "Source and project files (*.cs;*.vb;*.csproj;*.vbproj)|*.cs;*.vb;*.csproj;*.vbproj|All files (*.*)|*.*"; } }
        /// <summary>The extensions InputFileValidator accepts, comma separated</summary>
        internal static string SupportedExtensions { get { return ".cs,.vb,.csproj,.vbproj"; } }
        /// <summary>{0} is the file</summary>
        internal static string UnsupportedFileError { get { return "{0} is not a C# or VB.NET source or project file."; } }
        /// <summary>{0} is the output directory</summary>
        internal static string CreateOutputDirectoryError { get { return "Could not create the output directory {0}"; } }
        internal static string CloneTemplatePrompt { get { return "Name of the new template:"; } }
    }
}
