/*
 * Pairs a DataKey with a description and an optional value. Key and Description are fixed once
 * constructed, while Value stays settable. The two-argument constructor leaves Value null until a
 * caller sets it.
 */
namespace TortaliaSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// Contains a members name and description
    /// </summary>
    public class DataProperty
    {
        public DataProperty(DataKey key, string description) 
        {
            Key = key;
            Description = description;
        }

        public DataProperty(DataKey key, string description, string value) 
        {
            Key = key;
            Description = description;
            Value=value;
        }

        public DataKey Key { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// The name of the parameter or property
        /// </summary>
        public string Value { get; set; }
    }
}
