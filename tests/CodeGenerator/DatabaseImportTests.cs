/*
 * Drives the code generator's fill-from-database dialog through its presenter, as a user would,
 * against a SQLite file and a local PostgreSQL server. NewConnection answers the two forms that a
 * new connection shows: the database type pick list, then the connection form. Each test therefore
 * only supplies the fields. The tests check which tables and columns are read, how selected tables
 * become entities, that a working connection is saved and its schema reused, and that a failing
 * one leaves nothing saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KellermanSoftware.Common.Gui;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Providers;
using TortaliaSoftware.ManagedConnectionDialog;
using TortaliaSoftware.NetCodeGenerator;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using Xunit;

namespace Tests.CodeGenerator
{
    public class DatabaseImportTests : CodeGeneratorTestBase
    {
        /// <summary>
        /// Used only to create and drop the test table directly; the dialog reaches the same server
        /// through the fields FillPostgreSql sets.
        /// </summary>
        private const string PostgreSql = "Host=127.0.0.1;Database=daltest;User ID=dal;Password=dal";

        /// <summary>
        /// New connection as the user makes it: pick the database type, fill the connection dialog
        /// </summary>
        private static void NewConnection(frmFillFromDatabase dialog, string databaseType, Action<ConnectionForm> fill)
        {
            // Each pair names a form type and what to do with it when it appears: pick the
            // database type and press OK, then fill and accept the connection form.
            WithDialogs(() => dialog.Presenter.NewConnection(),
                (typeof(frmPickList), f =>
                {
                    ((frmPickList)f).Select(databaseType);
                    ((Button)f.Controls.Find("btnOK", true).Single()).PerformClick();
                }),
                (typeof(ConnectionForm), f =>
                {
                    fill((ConnectionForm)f);
                    ((ConnectionForm)f).Accept();
                }));
        }

        private static void FillPostgreSql(ConnectionForm form, string password)
        {
            form.SetField(DataKey.Server, "127.0.0.1");
            form.SetField(DataKey.Database, "daltest");
            form.SetField(DataKey.UserId, "dal");
            form.SetField(DataKey.Password, password);
        }

        [Fact]
        public void SqliteTablesBecomeEntitiesAndTheConnectionIsKept()
        {
            string file = Path.Combine(Folder, "shop.db");
            using (var db = new DataHelper(new SqLiteProvider()) { ConnectionString = "Data Source=" + file })
            {
                db.ExecuteNonQuery("CREATE TABLE order_line (id INTEGER PRIMARY KEY, unit_price DECIMAL(10,2), placed DATETIME, note TEXT)");
                db.ExecuteNonQuery("CREATE TABLE customer (id INTEGER PRIMARY KEY, email VARCHAR(80))");
            }

            string connectionName;
            using (var dialog = new frmFillFromDatabase())
            {
                // For SQLite only the Database field is filled, with the path of the file.
                NewConnection(dialog, "SqLite", form => form.SetField(DataKey.Database, file));

                // Tables come back in name order, customer before order_line, although order_line
                // was created first.
                Assert.Equal(new[] { "customer", "order_line" }, dialog.Tables.Select(o => o.TableName));
                Assert.True(dialog.Tables.All(t => t.Selected && t.Fields.All(f => f.Selected)));
                Assert.Equal("id", dialog.Tables[1].Fields[0].ColumnName);
                // The saved connection's name is the database type, a space, a dash, two spaces
                // and the file path; the later Connect calls use it.
                connectionName = "SqLite -  " + file;
                dialog.Tables[0].Selected = false;

                using (var form = new TestMainForm())
                {
                    // An existing order_line entity with a Guid Id is merged with the table. The
                    // id column matches Id, and Id keeps Guid instead of the column's type. The
                    // other columns are added, giving Id, note, placed, unit_price.
                    form.Presenter.AddEntity("order_line", false).Properties.Add(new CodeGenProp { Name = "Id", DataType = DataType.Guid });
                    form.Entities = form.Presenter.ConvertTablesToEntities(dialog.Tables);

                    var entity = form.Entities.Single();
                    Assert.Equal(new[] { "Id", "note", "placed", "unit_price" }, entity.Properties.Select(o => o.Name));
                    Assert.Equal(DataType.Guid, entity.Properties[0].DataType);
                    Assert.Equal(DataType.DateTime, entity.Properties[2].DataType);
                    Assert.Equal(ControlType.DateInput, entity.Properties[2].ControlType);
                }
            }

            // The connection is saved encrypted; connecting to it again caches its schema
            string settings = File.ReadAllText(Path.Combine(Folder, "config", "TortaliaSoftware", "NetCodeGenerator", "Settings.ini"));
            Assert.Contains("[Connections]", settings);
            Assert.DoesNotContain(file, settings);

            using (var dialog = new frmFillFromDatabase())
            {
                dialog.Presenter.LoadConnections();
                dialog.Presenter.Connect(connectionName);
                Assert.Equal(new[] { "customer", "order_line" }, dialog.Tables.Select(o => o.TableName));
                // Connecting by the saved name restores the database path as well as the tables.
                Assert.Equal(file, dialog.DatabaseName);
            }

            using (var db = new DataHelper(new SqLiteProvider()) { ConnectionString = "Data Source=" + file })
                db.ExecuteNonQuery("CREATE TABLE later (id INTEGER PRIMARY KEY)");

            using (var dialog = new frmFillFromDatabase())
            {
                dialog.Presenter.Connect(connectionName);
                // The table named later was created after the first connect but is not listed, so
                // the tables shown come from the earlier read, not from the file.
                Assert.Equal(new[] { "customer", "order_line" }, dialog.Tables.Select(o => o.TableName));
            }
        }

        [Fact]
        public void ATableClickedOrCheckedInTheSortedListIsThatTable()
        {
            using (var dialog = new frmFillFromDatabase())
            {
                // Tables holds Zone before alpha. The asserts check that selecting or checking
                // alpha in the list reaches the alpha Table, whatever its position in the list.
                dialog.Tables = new List<Table> { new Table { TableName = "Zone" }, new Table { TableName = "alpha" } };
                var list = (CheckedListBox)typeof(frmFillFromDatabase).GetField("lstTables", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);

                list.SelectedIndex = list.Items.IndexOf("alpha");
                Assert.Equal("alpha", dialog.SelectedTable.TableName);
                list.SetItemChecked(list.Items.IndexOf("alpha"), true);
                Assert.Equal(new[] { "alpha" }, dialog.Tables.Where(o => o.Selected).Select(o => o.TableName));
            }
        }

        [Fact]
        public void PostgreSqlTablesAreRead()
        {
            string table = "codegen_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var db = new DataHelper(new PostgreSqlProvider()) { ConnectionString = PostgreSql })
                db.ExecuteNonQuery("CREATE TABLE " + table + " (id SERIAL PRIMARY KEY, title VARCHAR(40) NOT NULL, active BOOLEAN)");

            try
            {
                using (var dialog = new frmFillFromDatabase())
                {
                    NewConnection(dialog, "PostgreSql", form => FillPostgreSql(form, "dal"));

                    var read = dialog.Tables.Single(o => o.TableName == table);
                    // Fields come back as id, active, title, while the table was created as id,
                    // title, active; Fields[2] is therefore title.
                    Assert.Equal(new[] { "id", "active", "title" }, read.Fields.Select(o => o.ColumnName));
                    Assert.Equal(40, read.Fields[2].Length);
                    // title was VARCHAR(40) NOT NULL, so it reads as length 40 with nulls not
                    // allowed.
                    Assert.False(read.Fields[2].AllowDbNull);

                    // Other tables in the shared database are deselected, so conversion yields
                    // exactly one entity.
                    foreach (var other in dialog.Tables.Where(o => o != read))
                        other.Selected = false;
                    using (var form = new TestMainForm())
                    {
                        var entity = form.Presenter.ConvertTablesToEntities(dialog.Tables).Single();
                        // SERIAL, BOOLEAN and VARCHAR map to Int32, Boolean and String, in the
                        // field order above.
                        Assert.Equal(new DataType?[] { DataType.Int32, DataType.Boolean, DataType.String }, entity.Properties.Select(o => o.DataType));
                    }
                }
            }
            finally
            {
                using (var db = new DataHelper(new PostgreSqlProvider()) { ConnectionString = PostgreSql })
                    db.ExecuteNonQuery("DROP TABLE " + table);
            }
        }

        [Fact]
        public void AConnectionThatFailsIsReportedAndNothingIsSaved()
        {
            using (var dialog = new frmFillFromDatabase())
            {
                NewConnection(dialog, "PostgreSql", form => FillPostgreSql(form, "wrong"));

                // A refused password gives no tables, and Settings.ini is either absent or has no
                // [Connections] section.
                Assert.Empty(dialog.Tables);
                Assert.False(File.Exists(Path.Combine(Folder, "config", "TortaliaSoftware", "NetCodeGenerator", "Settings.ini"))
                             && File.ReadAllText(Path.Combine(Folder, "config", "TortaliaSoftware", "NetCodeGenerator", "Settings.ini")).Contains("[Connections]"));
            }
        }
    }
}
