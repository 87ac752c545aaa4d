/*
 * Attaches a fixed text caption to a property; the string passed to the constructor is kept
 * unchanged and returned by Caption.
 */
using System;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint {
    /// <summary>
    /// Identifies a text caption for a column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CaptionAttribute : Attribute {

        private readonly string caption;

        public CaptionAttribute(string value) {
            caption = value;
        }

        public string Caption {
            get { return caption; }
        }

        /// <summary>
        /// Internal holder whose single field carries an isolated storage file reference.
        /// </summary>
        internal sealed class FileHolder {
            internal System.IO.IsolatedStorage.IsolatedStorageFile storage;

            internal FileHolder() {
            }
        }

    }
}
