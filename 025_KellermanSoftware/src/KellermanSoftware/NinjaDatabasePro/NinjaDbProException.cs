/*
 * An exception whose Message is formatted once, in the constructor, from a format string and
 * arguments.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    public sealed class NinjaDbProException : Exception
    {
        private readonly string _message;

        public override string Message
        {
            get
            {
                return _message;
            }
        }

        public NinjaDbProException(string message, params object[] formatArguments)
        {
            // string.Format throws FormatException when a placeholder has no matching argument,
            // for example {1} with only one argument.
            this._message = string.Format(message, formatArguments);
        }
    }
}
