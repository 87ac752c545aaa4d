/*
 * Describes a file database. The Database field is the file path, written as Data Source, with an
 * optional Password and many options. BuildConnectionString writes Data Source, then Password when
 * it is filled, then the options sorted by name.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// SQLite
    /// </summary>
    public class SqliteConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SqliteConnectionStringProvider()
            : base("SQLite.NET")
        {
            // The .db default extension is also one of the three FileFilter patterns below.
            DefaultFileExtension = ".db";
            HelpList.Add("https://www.connectionstrings.com/sqlite/");
            DataProperties.Add(new DataProperty(DataKey.Database, "Data Source"));
            // There is no UserId field, so Password is the only credential that can be written,
            // and only when it holds a value.
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            AddAdvanced("Version", "3");
            // Version is the only option in AlwaysAdvanced, so it can be written while unchanged;
            // the rest appear only after they differ from their DefaultValue.
            AlwaysAdvanced.Add("Version");
            AddAdvanced("New", string.Empty);
            AddAdvanced("UseUTF16Encoding", "False");
            AddAdvanced("Legacy Format", "False");
            AddAdvanced("Pooling", "False");
            AddAdvanced("Max Pool Size", "100");
            AddAdvanced("Read Only", "False");
            // DateTimeFormat, Enlist, Journal Mode and Synchronous each take one of their listed
            // values.
            AddAdvanced("DateTimeFormat", new [] { "ISO8601", "Ticks", "CurrentCulture" }, "ISO8601");
            AddAdvanced("BinaryGUID", "True");
            AddAdvanced("Cache Size", "2000");
            AddAdvanced("Page Size", "1024");
            AddAdvanced("Enlist", new [] { "Y", "N" }, "Y");
            AddAdvanced("FailIfMissing", "False");
            AddAdvanced("Max Page Count", "5000");
            AddAdvanced("Journal Mode", new [] { "DELETE", "TRUNCATE", "PERSIST", "MEMORY", "OFF" }, "DELETE");
            AddAdvanced("Synchronous", new [] { "OFF", "NORMAL", "FULL" }, "FULL");

            // The first filter entry matches .sqlite, .db and .sqlite3 files, which are separated
            // by ';' in its pattern part.
            FileFilter = "Sqlite Files (*.sqlite, *.db, *.sqlite3)|*.sqlite;*.db;*.sqlite3|All Files (*.*)|*.*";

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
