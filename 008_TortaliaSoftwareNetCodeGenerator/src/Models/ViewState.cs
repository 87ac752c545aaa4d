namespace TortaliaSoftware.NetCodeGenerator.Logic.Models
{

    /// <summary>
    /// Drives which screen controls are available.
    /// </summary>
    public enum ViewState
    {
        /// <summary>
        /// Nothing happening
        /// </summary>
        Initial,

        /// <summary>
        /// A directory is chosen
        /// </summary>
        ProjectSelected,

        /// <summary>
        /// Generation in progress
        /// </summary>
        Generating
    }

}
