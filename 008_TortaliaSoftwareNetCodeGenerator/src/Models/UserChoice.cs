namespace TortaliaSoftware.NetCodeGenerator.Logic.Models
{
    /// <summary>
    /// The users message box choices
    /// </summary>
    public enum UserChoice
    {
        /// <summary>
        /// None means no choice was made.
        /// </summary>
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }

}
