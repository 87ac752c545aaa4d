/*
 * Describes a server or file database connection with four fields and a set of options, two of
 * them chosen from fixed lists. With no Provider entry, BuildConnectionString starts with
 * DataSource and Database, then User and Password, then the options sorted by name.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Firebird
    /// </summary>
    public class FirebirdConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FirebirdConnectionStringProvider()
            : base("Firebird ADO.NET Data Provider")
        {
            // The .fdb default extension is also the first pattern in FileFilter below.
            DefaultFileExtension = ".fdb";
            HelpList.Add("http://www.connectionstrings.com/firebird/");
            HelpList.Add("http://www.firebirdsql.org/en/reference-manuals/");
            HelpList.Add("http://charset-notes.example/firebird/charsets.htm");
            HelpList.Add("http://www.firebirdnews.org/docs/fb2min.html");
            // Server is written as DataSource. With no IsTrustedConnection field, User and
            // Password are always written whenever they are filled.
            DataProperties.Add(new DataProperty(DataKey.Server, "DataSource"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            AddAdvanced("Port", "3050");
            // Dialect is picked from 1, 2 or 3 and is in AlwaysAdvanced; Port isn't, so Port is
            // written only when its Data differs from its DefaultValue.
            AddAdvanced("Dialect", new [] { "1", "2", "3" }, "3");
            AlwaysAdvanced.Add("Dialect");

            // Choice list for the Charset option, which defaults to NONE.
            string[] charSets = new[]
                                    {
                                        "NONE", "UNICODE_FSS", "UTF8", "ISO8859_1",
                                        "ISO8859_2", "ISO8859_3", "ISO8859_4", "ISO8859_5",
                                        "ISO8859_6", "ISO8859_7", "ISO8859_8", "ISO8859_9",
                                        "ISO8859_13", "WIN1250", "WIN1251", "WIN1252",
                                        "WIN1253", "WIN1254", "WIN1255", "WIN1256",
                                        "WIN1257", "WIN1258", "DOS437", "DOS737",
                                        "DOS775", "DOS850", "DOS852", "DOS857",
                                        "DOS858", "DOS860", "DOS861", "DOS862",
                                        "DOS863", "DOS864", "DOS865", "DOS866",
                                        "DOS869", "BIG_5", "KOI8R", "KOI8U", "CYRL",
                                        "KSC_5601", "NEXT", "SJIS_0208",
                                        "EUCJ_0208", "GB_2312", "CP943C", "TIS620"
                                    };

            AddAdvanced("Charset", charSets, "NONE");

            // Role starts empty. Like the pool, lifetime and packet options below, it isn't in
            // AlwaysAdvanced, so it is written only after it is changed from its DefaultValue.
            AddAdvanced("Role", string.Empty);
            AddAdvanced("Connection lifetime", "15");
            AddAdvanced("Pooling", "true");
            AddAdvanced("MinPoolSize", "0");
            AddAdvanced("MaxPoolSize", "100");
            AddAdvanced("Packet Size", "8192");
            // ServerType is picked from 0 or 1, defaults to 0, and is also in AlwaysAdvanced.
            AddAdvanced("ServerType", new [] { "0", "1" }, "0");
            AlwaysAdvanced.Add("ServerType");

            // One filter entry matches both .fdb and .gdb, because its pattern part separates them
            // with ';'; the second entry shows all files.
            FileFilter = "Firebird Files (*.fdb, *.gdb)|*.fdb;*.gdb|All Files (*.*)|*.*";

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
