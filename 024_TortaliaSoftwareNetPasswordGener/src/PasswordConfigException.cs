using System;

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// Invalid configuration of password generation. Often thrown from <see cref="PasswordConfig.VerifyConfiguration"/>
    /// </summary>
    public class PasswordConfigException : Exception
    {
        /// <summary>
        /// Standard exception constructors, passing message and inner exception to the base class.
        /// </summary>
        public PasswordConfigException()
        {
        }

        public PasswordConfigException(string message)
            : base(message)
        {
        }

        public PasswordConfigException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
