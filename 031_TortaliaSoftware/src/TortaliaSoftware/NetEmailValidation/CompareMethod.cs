namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// The type of comparison to use for white and black listing
    /// </summary>
    /// <remarks>
    /// An example is blacklisting a domain such as excite.com
    /// </remarks>
    public enum CompareMethod
    {
        /// <summary>
        /// Will do a partial match to left of @.
        /// </summary>
        /// <remarks>
        /// Joe.Smith matches joe.smith@excite.com
        /// </remarks>
        UserName,

        /// <summary>
        /// Will do a end match after the @.
        /// </summary>
        DomainName,

        /// <summary>
        /// Will do a complete email match.
        /// </summary>
        Email,

        /// <summary>
        /// Will see if the text is contained anywhere
        /// </summary>
        Contains,

        /// <summary>
        /// Will see if the text is containted anywhere as a whole word
        /// </summary>
        ContainsWord
    }
}
