using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Providers;
using Tortalia.EasyDatabaseCreatorLogic.Views;

namespace Tortalia.EasyDatabaseCreatorLogic.Presenters
{
    /// <summary>
    /// The project of the main window: its tables (with their fields and indexes), opened from and
    /// saved to a project file, or read from a SQLite database. Opened and saved files go to the
    /// settings sections "RecentFiles" and "RecentDatabases", which the dashboard lists.
    /// </summary>
    public class DatabaseCreatorPresenter
    {
        public const string RECENT_FILES = "RecentFiles";
        public const string RECENT_DATABASES = "RecentDatabases";

        private readonly IDatabaseCreatorView _view;
        private readonly SettingsLogic _settingsLogic;

        public DatabaseCreatorPresenter(IDatabaseCreatorView view)
        {
            _view = view;
            _settingsLogic = CreateSettingsLogic();
            Tables = new List<Table>();
        }

        /// <summary>
        /// The settings of the program, the ones the dashboard reads
        /// </summary>
        public static SettingsLogic CreateSettingsLogic()
        {
            return new SettingsLogic(new SettingsConfig
            {
                CompanyName = "TortaliaSoftware",
                ProjectName = "EasyDatabaseCreator"
            });
        }

        /// <summary>
        /// The tables of the project
        /// </summary>
        public List<Table> Tables { get; private set; }

        /// <summary>
        /// The project file, null until the project is opened or saved
        /// </summary>
        public string ProjectPath { get; private set; }

        public void NewProject()
        {
            Tables = new List<Table>();
            ProjectPath = null;
            _view.IsDirty = false;
        }

        public void OpenProject(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                Tables = (List<Table>)new XmlSerializer(typeof(List<Table>)).Deserialize(stream);
            }

            ProjectPath = filePath;
            _view.IsDirty = false;
            AddRecent(RECENT_FILES, filePath);
        }

        public void SaveProject(string filePath)
        {
            using (FileStream stream = File.Create(filePath))
            {
                new XmlSerializer(typeof(List<Table>)).Serialize(stream, Tables);
            }

            ProjectPath = filePath;
            _view.IsDirty = false;
            AddRecent(RECENT_FILES, filePath);
        }

        /// <summary>
        /// Reads the tables of a SQLite database, with their fields and indexes, into a new project
        /// </summary>
        public void OpenDatabase(string databaseFile)
        {
            if (!File.Exists(databaseFile))
                throw new FileNotFoundException("The database does not exist", databaseFile);

            using (DataHelper db = new DataHelper(new SqLiteProvider(), "Data Source=" + databaseFile))
            {
                Tables = db.GetDatabaseTables();
            }

            ProjectPath = null;
            _view.IsDirty = true;
            AddRecent(RECENT_DATABASES, databaseFile);
        }

        private void AddRecent(string section, string filePath)
        {
            _settingsLogic.SaveSetting(section, filePath, DateTime.Now.ToString("s"));
        }

        /// <summary>
        /// The column types a key or an index can be made of
        /// </summary>
        public List<DbType> TypesEligibleForPrimaryKey()
        {
            return new List<DbType>
            {
                DbType.AnsiString,
                DbType.AnsiStringFixedLength,
                DbType.Byte,
                DbType.Date,
                DbType.DateTime,
                DbType.DateTime2,
                DbType.DateTimeOffset,
                DbType.Decimal,
                DbType.Guid,
                DbType.Int16,
                DbType.Int32,
                DbType.Int64,
                DbType.SByte,
                DbType.String,
                DbType.StringFixedLength,
                DbType.UInt16,
                DbType.UInt32,
                DbType.UInt64
            };
        }
    }
}
