/*
 * Describes an ODBC driver connection with one server field, written as ServerAddress, and a set
 * of driver options. There is no Provider entry, so BuildConnectionString starts with the server
 * pair and then appends the options sorted by name. Parsing matches the same names without regard
 * to case.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// FileMaker Pro ODBC
    /// </summary>
    public class FileMakerProOdbcConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FileMakerProOdbcConnectionStringProvider()
            : base("FileMaker Pro ODBC Provider")
        {
            HelpList.Add("https://www.connectionstrings.com/filemaker/");
            HelpList.Add("http://www.filemaker.com/technet/");
            // Only Server is a field, so database and credential pairs are never written.
            DataProperties.Add(new DataProperty(DataKey.Server, "ServerAddress"));

            AddAdvanced("Driver", "FileMaker Pro");
            AddAdvanced("AllAsText", "0");
            AddAdvanced("ApplicationUsingThreads", "1");
            AddAdvanced("FetchChunkSize", "100");
            AddAdvanced("FileOpenCache", "0");
            AddAdvanced("IntlSort", "0");
            AddAdvanced("MaxTextlength", "255");
            AddAdvanced("TranslationOption", "0");
            AddAdvanced("UseRemoteConnection", "1");
            
            // Every option is listed in AlwaysAdvanced, so each one may be written even when
            // unchanged, depending on the field check in AddAdvancedOptions.
            AlwaysAdvanced.Add("Driver");
            AlwaysAdvanced.Add("AllAsText");
            AlwaysAdvanced.Add("ApplicationUsingThreads");
            AlwaysAdvanced.Add("FetchChunkSize");
            AlwaysAdvanced.Add("FileOpenCache");
            AlwaysAdvanced.Add("IntlSort");
            AlwaysAdvanced.Add("MaxTextlength");
            AlwaysAdvanced.Add("TranslationOption");
            AlwaysAdvanced.Add("UseRemoteConnection");
        }

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }

        public override void TestConnection()
        {
            throw new NotImplementedException();
        }
    }
}
