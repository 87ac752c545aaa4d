namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// The result of an individual check
    /// </summary>
    public enum ValidationOptionResult
    {
        /// <summary>
        /// The option was not selected
        /// </summary>
        NotRun = 0,

        /// <summary>
        /// The validator found the value
        /// </summary>
        Matched = 1,

        /// <summary>
        /// The validator did not find the value
        /// </summary>
        NotMatched = 2,

        /// <summary>
        /// The check was successful
        /// </summary>
        Pass = 3,

        /// <summary>
        /// The check failed
        /// </summary>
        Fail = 4
    }
}
