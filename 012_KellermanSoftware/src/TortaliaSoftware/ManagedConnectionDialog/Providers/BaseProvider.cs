/*
 * Two connection-dialog providers, one for SQLite and one for Teradata, derive from BaseProvider.
 * Each constructor passes its own ConnectionString to the base constructor. It then fills
 * inherited members: help entries, DataProperties that pair a DataKey with a help string, and
 * advanced options added through AddAdvanced. Both providers report DialogType.Simple.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;

namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    public class SqliteProvider : BaseProvider
    {
        /// <summary>
        /// The base constructor runs first with Sqlite.ConnectionString, so the inherited lists
        /// exist before the Add calls below use them.
        /// </summary>
        public SqliteProvider()
            : base(Sqlite.ConnectionString)
        {
            HelpList.Add(SqliteHelp.URL);
            // Only Database and Password are given DataKey entries here; every other SQLite
            // setting goes through the advanced calls.
            DataProperties.Add(new DataProperty(DataKey.Database, SqliteHelp.DBQ));
            DataProperties.Add(new DataProperty(DataKey.Password, SqliteHelp.PWD));
            AddAdvanced(SqliteHelp.Cache, SqliteHelp.CacheSize);
            // Deferred goes straight into AlwaysAdvanced rather than through AddAdvanced, unlike
            // the entries around it.
            AlwaysAdvanced.Add(SqliteHelp.Deferred);
            AddAdvanced(SqliteHelp.DefaultLockTimeout, string.Empty);
            AddAdvanced(SqliteHelp.ExtraHandleStatistics, SqliteHelp.Flags);
            AddAdvanced(SqliteHelp.FMTOnlyDelete, SqliteHelp.ForeignKeys);
            AddAdvanced(SqliteHelp.FormatDescribeParameters, SqliteHelp.FormatTimespan);
            AddAdvanced(SqliteHelp.IgnoreOptimizeIgnoreBusy, SqliteHelp.ImpersonateUser);
            AddAdvanced(SqliteHelp.InterruptOnTimeout, SqliteHelp.Flags);
            // The three-argument AddAdvanced overload takes a name, a list of strings and one more
            // string.
            AddAdvanced(SqliteHelp.Legacy_Format, new List<string> { SqliteHelp.LegacyTypes, SqliteHelp.LimitSqliteCompatibility, SqliteHelp.LoadExtension }, SqliteHelp.LegacyTypes);
            AddAdvanced(SqliteHelp.LockedIsotopeOnOpen, SqliteHelp.LoadExtensionDirectory);
            AddAdvanced(SqliteHelp.LowercaseTimeline, SqliteHelp.NCharConversion);
            AddAdvanced(SqliteHelp.Pooling, SqliteHelp.PrepareRetries);
            AddAdvanced(SqliteHelp.ProgressOps, new List<string> { SqliteHelp.ReadOnly, SqliteHelp.SetLongNarrow }, SqliteHelp.ShortNull);
            AddAdvanced(SqliteHelp.ShortProcess, SqliteHelp.SoftIRequery);
            AddAdvanced(SqliteHelp.SyncPragma, SqliteHelp.TimelineID);
            AddAdvanced(SqliteHelp.TimelineOfFile, new List<string> { SqliteHelp.Total_Changes, SqliteHelp.UpdateDeleteOnPrimaryKey, SqliteHelp.UseUTF16Encoding, SqliteHelp.VersionIndicatorForAffectedRows, SqliteHelp.TimelineOption5 }, SqliteHelp.TimelineDefault);
            AddAdvanced(SqliteHelp.LastOption, new List<string> { SqliteHelp.LastOptionValue1, SqliteHelp.LastOptionValue2, SqliteHelp.LastOptionValue3 }, SqliteHelp.LastOptionValue3);
            // Uses the Windows Forms file-dialog filter format of description|pattern pairs,
            // giving two choices with *.db listed first.
            FileFilter = "SQLite files (*.db)|*.db|SQLite files(*.sqlite)|*.sqlite";
        }

        /// <summary>
        /// Returns a constant, so the value never depends on the options added in the constructor.
        /// </summary>
        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }
    }

    public class TeradataProvider : BaseProvider
    {
        public TeradataProvider()
            : base(Teradata.ConnectionString)
        {
            // Three help entries are added, in this order.
            HelpList.Add(TeradataHelp.URL);
            HelpList.Add(TeradataHelp.URL2);
            HelpList.Add(TeradataHelp.URL3);

            // Teradata has no Database key; DBCName is bound to DataKey.Server instead.
            DataProperties.Add(new DataProperty(DataKey.Server, TeradataHelp.DBCName));
            DataProperties.Add(new DataProperty(DataKey.UserId, TeradataHelp.Username));
            DataProperties.Add(new DataProperty(DataKey.Password, TeradataHelp.Password));

            AddAdvanced(TeradataHelp.AccountID, TeradataHelp.AccumulatedHexCharsetType);
            AddAdvanced(TeradataHelp.Blob, TeradataHelp.BufferSize);
            AddAdvanced(TeradataHelp.CharacterType, TeradataHelp.ColumnLimit);
            AddAdvanced(TeradataHelp.DataLabel, TeradataHelp.DateConversion);
        }

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }
    }
}
