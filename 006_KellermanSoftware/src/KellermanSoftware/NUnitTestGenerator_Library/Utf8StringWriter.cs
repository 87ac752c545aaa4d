/*
 * StringWriter that reports UTF-8 instead of the base class's UTF-16 as its encoding.
 */
using System.IO;
using System.Text;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    //https://msdn.microsoft.com/en-us/library/system.io.stringwriter.encoding(v=vs.110).aspx
    internal sealed class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// Only the reported Encoding changes; written text is still held in a string.
        /// </summary>
        public override Encoding Encoding => Encoding.UTF8;
    }
}
