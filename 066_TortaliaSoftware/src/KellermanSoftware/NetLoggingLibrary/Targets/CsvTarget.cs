using System;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Writes each entry as one CSV row, under a header row, to a rolling file. The fields are
    /// escaped by BaseTarget.ProcessField, which knows this default CSV layout.
    /// </summary>
    [Serializable]
    public sealed class CsvTarget : BaseFileTarget
    {
        public CsvTarget()
        {
            Name = "CsvTarget";
            Setup();
        }

        public CsvTarget(string path) : base(path)
        {
            Name = "CsvTarget";
            Setup();
        }

        private void Setup()
        {
            Header = CsvHeader + Environment.NewLine;
            MessageFormat = CsvMessageFormat;
        }

        override protected string Extension => ".csv";

        override protected void ProcessLine()
        {
            CurrentLine = FormatMessage(CurrentEntry);
        }
    }
}
