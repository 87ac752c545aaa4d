using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Writes each entry as one plain text line, using the unmodified MessageFormat, to a rolling text file.
    /// </summary>
    [Serializable]
    public sealed class FileTarget : BaseFileTarget
    {
        public FileTarget()
        {
            Name = "FileTarget";
        }

        public FileTarget(string path) : base(path)
        {
            Name = "FileTarget";
        }

        override protected string Extension => ".txt";

        override protected void ProcessLine()
        {
            CurrentLine = FormatMessage(CurrentEntry);
        }
    }
}
