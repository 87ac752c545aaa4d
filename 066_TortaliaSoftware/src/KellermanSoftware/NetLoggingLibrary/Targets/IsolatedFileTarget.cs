/*
 * Plain-text form of the isolated-storage file target: each entry becomes one line formatted by
 * MessageFormat, and the base class writes it to a file with the .txt extension.
 */
using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public sealed class IsolatedFileTarget : BaseIsolatedFileTarget
    {
        public IsolatedFileTarget()
        {
            Name = "IsolatedFileTarget";
        }

        public IsolatedFileTarget(string path) : base(path)
        {
            Name = "IsolatedFileTarget";
        }

        override protected string Extension => ".txt";

        override protected void ProcessLine()
        {
            CurrentLine = FormatMessage(CurrentEntry);
        }
    }
}
