namespace TortaliaSoftware.UserAgentParser
{
    /// <summary>
    /// Container class used for holding information about model and platform properties
    /// </summary>
    public class ModelProperty
    {
        /// <summary>
        /// The property identified which was matched
        /// </summary>
        public string Property { get; set; }

        /// <summary>
        /// The property value identified which was matched
        /// </summary>
        public string PropertyValue { get; set; }     
    }
}
