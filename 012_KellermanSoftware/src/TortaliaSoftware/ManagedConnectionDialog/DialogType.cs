namespace TortaliaSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// Flag to describe a specific type of dialog
    /// </summary>
    public enum DialogType 
    {
        /// <summary>
        /// If the underlying provider supports trusted connections
        /// </summary>
        Trusted, 

        /// <summary>
        /// A dialog with a simple Username and Password
        /// </summary>
        Simple, 

        /// <summary>
        /// An Oracle specific dialog
        /// </summary>
        Oracle 
    };

}
