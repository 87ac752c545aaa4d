namespace TortaliaSoftware.NetCodeGenerator.Logic.Models
{
    /// <summary>
    /// The status of the application
    /// </summary>
    public enum OperationStatus
    {
        /// <summary>
        /// Not doing anything
        /// </summary>
        Ready,

        /// <summary>
        /// Folder has been selected and templates are counted
        /// </summary>
        CountingTemplates,

        /// <summary>
        /// Cleaning up old files
        /// </summary>
        CleanupOldFiles,

        /// <summary>
        /// Cleaning up empty directories
        /// </summary>
        DeleteEmptyDirectories,

        /// <summary>
        /// Running any preprocess scripts
        /// </summary>
        PreProcess,

        /// <summary>
        /// Generating the templates
        /// </summary>
        Generating,

        /// <summary>
        /// Copying the files per the settings
        /// </summary>
        CopyingFiles,

        /// <summary>
        /// Running any post process scripts
        /// </summary>
        PostProcess,

        /// <summary>
        /// Processing is complete
        /// </summary>
        Finished,

        /// <summary>
        /// The generation process was canceled
        /// </summary>
        Canceled
    }

}
