using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Net.Mail;
using System.Runtime.InteropServices;
using TortaliaSoftware.Serialization;


namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Holds the schema definition for a table
    /// </summary>
    public class Schema
    {
        /// <summary>
        /// Schema information for a column
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct SchemaData
        {
            /// <summary>
            /// The data type
            /// </summary>
            internal Type dataType;

            /// <summary>
            /// The default value
            /// </summary>
            internal object defaultValue;

            /// <summary>
            /// The size
            /// </summary>
            internal long size;
        }

        /// <summary>
        /// The ID of the table this schema applies to
        /// </summary>
        public int TableId { get; set; }

        /// <summary>
        /// The text based schema for a type
        /// </summary>
        public string Definition { get { return _pk.Text; } set { _pk.Text = value; } }

        /// <summary>
        /// The definition text lives in the holder's Text, so the holder must exist before
        /// Definition is read or set.
        /// </summary>
        private PrimaryKeyAttribute.MessageHolder _pk = new PrimaryKeyAttribute.MessageHolder();
    }
}
