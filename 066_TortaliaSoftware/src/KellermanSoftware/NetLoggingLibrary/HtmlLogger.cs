/*
 * Writes log entries as HTML: the constructor runs the base initialization and then the CSS file
 * creation, Header and Footer supply the text around the entries, and ProcessLine builds
 * CurrentLine from CurrentEntry using a row format string from resources. Message and
 * AdditionalData pass through ProcessField first; the other fields are used as they stand, with
 * ElapsedTime written in invariant culture.
 */
using System;
using System.Globalization;
using KellermanSoftware.NetLoggingLibrary.Properties;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary
{
    sealed class HtmlLogger : BaseFileLogger
    {
        #region Constructors
        public HtmlLogger(string path) : base(path)
        {
            Initialize();
            CreateCSSFile();
        }
        #endregion

        #region Properties

        protected override string Extension => Resources.HTMLExtensionFilter;

        protected override string Header
        {
            get
            {
                return string.Concat(Resources.LiteralHtmlHeaderCss, Environment.NewLine);
            }
        }

        protected override string Footer
        {
            get
            {
                return string.Concat(Resources.LiteralHtmlClosure, Environment.NewLine);
            }
        }
        #endregion

        #region Methods

        protected override void ProcessLine()
        {
            string format = Resources.LiteralHtmlRowfmt;

            // The order of these arguments must match placeholders {0} to {9} in the row format;
            // the trailing newline is {9}.
            object[] args =
            {
                ProcessField(CurrentEntry.Message),
                ProcessField(CurrentEntry.AdditionalData),
                CurrentEntry.LogTime.ToString(DateFormat),
                CurrentEntry.ElapsedTime.ToString(CultureInfo.InvariantCulture),
                CurrentEntry.LogLevel.ToString(),
                CurrentEntry.UserName,
                CurrentEntry.ProcessName,
                CurrentEntry.CallingMethod,
                CurrentEntry.MachineName,
                Environment.NewLine
            };

            CurrentLine = string.Format(CultureInfo.InvariantCulture, format, args);
        }


        private string ProcessField(string field)
        {
            // A null field makes Replace throw, and the catch turns that into an empty string, so
            // a missing AdditionalData gives empty text instead of a failed line.
            try
            {
                field = field.Replace(Environment.NewLine, Resources.LiteralHtmlLineBreak);

                field = Util.ReplaceXMLCharacters(field);
            }
            catch
            {
                field = string.Empty;
            }

            return field;
        }

        #endregion
    }
}
