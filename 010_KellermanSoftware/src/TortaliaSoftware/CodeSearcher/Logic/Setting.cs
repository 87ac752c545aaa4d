namespace TortaliaSoftware.CodeSearcher.Logic
{
    /// <summary>
    /// Settings used to populate the combo lists
    /// </summary>
    public enum Setting
    {
        /// <summary>
        /// Each value is a key for a stored setting or list; renaming one changes the key the
        /// stored data is read by.
        /// </summary>
        SearchText,
        IncludeDirectories,
        IncludeFiles,
        ExcludeFiles,
        ExcludeDirectories,
        Indexes,
        Editors,
        Advanced,
        DefaultEditor
    }
}
