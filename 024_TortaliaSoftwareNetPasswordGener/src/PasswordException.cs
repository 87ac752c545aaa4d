/*
 * Defines the general exception for password generation, with three constructors: no arguments, a
 * message, or a message plus an inner exception, each passed through to the base Exception.
 */
using System;

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// General exception thrown during password generation process.
    /// </summary>
    public class PasswordException : Exception
    {
        public PasswordException()
        {
        }

        public PasswordException(string message)
            : base(message)
        {
        }

        public PasswordException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
