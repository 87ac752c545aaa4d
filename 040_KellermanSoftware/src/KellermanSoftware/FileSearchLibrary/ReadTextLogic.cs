using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace KellermanSoftware.FileSearchLibrary
{
    /// <summary>
    /// Wraps file reads so missing files, locked files and denied access produce empty results
    /// instead of exceptions.
    /// </summary>
    internal class ReadTextLogic
    {
        readonly RemoveCommentLogic _removeCommentLogic;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ReadTextLogic()
        {
            _removeCommentLogic = Factory.GetRemoveCommentLogic();
        }

        /// <summary>
        /// Reads the lines of text as an Enumerable plus eats exceptions for OS access problems and typical file errors
        /// </summary>
        /// <param name="filePath">File to read</param>
        /// <returns>IEnumberable of lines of text, or empty list if there was a problem</returns>
        public IEnumerable<string> ReadLines(string filePath)
        {
            try
            {
                // File.ReadLines is lazy, so only errors from opening the file are caught here; an
                // error during enumeration reaches the caller.
                return File.ReadLines(filePath);
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (SecurityException)
            {
            }

            return new List<string>();
        }

        /// <summary>
        /// Reads the lines of text as an Enumerable but removes comments based on the file extension. Eats exceptions for OS access problems and typical file errors
        /// </summary>
        /// <param name="filePath">File to read</param>
        /// <returns>IEnumberable of lines of text, or empty enumeration if there was a problem</returns>
        public IEnumerable<string> ReadUncommentedLines(string filePath)
        {
            try
            {
                // The whole file is read so block comments spanning lines can be removed before
                // splitting.
                var commentRemoved = _removeCommentLogic.RemoveComments(File.ReadAllText(filePath), filePath);
                // Splitting on '\r' and '\n' separately turns each CRLF into an empty extra entry;
                // line searches are unaffected but line counts are.
                return commentRemoved.Split(new[] { '\r', '\n' });
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (SecurityException)
            {
            }

            return new List<string>();
        }

        /// <summary>
        /// Reads the lines of text as a string plus eats exceptions for OS access problems and typical file errors
        /// </summary>
        /// <param name="filePath">File to read</param>
        /// <returns>String of the file contents or empty string if there was a problem</returns>
        public string ReadAllText(string filePath)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (SecurityException)
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the lines of text as a string but removes comments based on file type. Eats exceptions for OS access 
        /// problems and typical file errors.
        /// </summary>
        /// <param name="filePath">File to read</param>
        /// <returns>String of the file contents or empty string if there was a problem</returns>
        public string ReadAllUncommentedText(string filePath)
        {
            try
            {
               // An exception thrown inside RemoveComments that is not one of the caught types
               // still propagates.
               return _removeCommentLogic.RemoveComments(File.ReadAllText(filePath), filePath);
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (FileNotFoundException)
            {
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (SecurityException)
            {
            }

            return string.Empty;
        }
    }
}
