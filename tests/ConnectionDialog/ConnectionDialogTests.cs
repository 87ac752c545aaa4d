/*
 * Checks the connection string dialog library. Each provider turns its field values and advanced
 * options into a connection string and can parse one back. DatabaseLogic lists the databases and
 * their providers and opens the dialog that a provider's DialogType names. Dialog tests go through
 * ShowAndAnswer, which starts a UI timer before the modal ShowForm call so that a callback can
 * fill in and accept or cancel the form while the call blocks. The provider's ConnectionString
 * then holds the result. Two tests open real MySQL and PostgreSQL connections with the built
 * strings, so they need those servers and a daltest database.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Npgsql;
using TortaliaSoftware.ManagedConnectionDialog;
using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;
using Xunit;

namespace Tests.ConnectionDialog
{
    public class ConnectionDialogTests
    {
        [Fact]
        public void EveryProviderBuildsAStringThatParsesBackIntoItsFields()
        {
            var logic = new DatabaseLogic();
            // The database list must already be in name order; it is compared with its own sorted
            // copy.
            Assert.Equal(logic.Databases.Select(d => d.Name).OrderBy(n => n), logic.Databases.Select(d => d.Name));

            foreach (Database database in logic.Databases)
            {
                foreach (BaseConnectionStringProvider provider in database.Providers)
                {
                    // Each of the four common fields gets its key name plus "Value", for example
                    // Server gets "ServerValue", so a value parsed back under the wrong key shows
                    // up.
                    foreach (DataKey key in new[] { DataKey.Server, DataKey.Database, DataKey.UserId, DataKey.Password })
                        if (provider.ValueExists(key))
                            provider.SetValue(key, key + "Value");
                    // The trusted flag is turned off because a trusted string leaves out user and
                    // password, as the Trusted test shows, and the round trip would then lose
                    // them.
                    if (provider.ValueExists(DataKey.IsTrustedConnection))
                        provider.SetValue(DataKey.IsTrustedConnection, "False");

                    string built = provider.BuildConnectionString();
                    // A fresh instance of the same provider type is made with its parameterless
                    // constructor, so nothing set on the first provider can carry over into the
                    // parsed one.
                    var parsed = (BaseConnectionStringProvider)Activator.CreateInstance(provider.GetType());
                    parsed.ParseConnectionString(built);

                    foreach (DataKey key in new[] { DataKey.Server, DataKey.Database, DataKey.UserId, DataKey.Password })
                        if (provider.ValueExists(key))
                            Assert.True(key + "Value" == parsed.GetValue(key), provider.Name + " " + key + ": " + built);
                }
            }
        }

        [Fact]
        public void AdvancedOptionsAreWrittenOnlyWhenChangedOrAlwaysNeeded()
        {
            var sqlite = new SqliteConnectionStringProvider();
            sqlite.SetValue(DataKey.Database, "/tmp/a.db");
            // Advanced options left at their default are not written, while Version=3 is always
            // written; parts are joined with "; ".
            Assert.Equal("Data Source=/tmp/a.db; Version=3", sqlite.BuildConnectionString());

            sqlite.Advanced["Journal Mode"].Data = "WAL";
            // A changed advanced option is written between Data Source and Version.
            Assert.Equal("Data Source=/tmp/a.db; Journal Mode=WAL; Version=3", sqlite.BuildConnectionString());

            var parsed = new SqliteConnectionStringProvider();
            parsed.ParseConnectionString(sqlite.BuildConnectionString());
            Assert.Equal("WAL", parsed.Advanced["Journal Mode"].Data);
        }

        [Fact]
        public void TheDialogsForAProviderAreTheOnesItsDialogTypeNames()
        {
            Assert.Equal(DialogType.Trusted, new SqlServerNetConnectionStringProvider().DialogType);
            Assert.Equal(DialogType.Oracle, new OracleNetConnectionStringProvider().DialogType);
            // SQLite has exactly one provider.
            Assert.Equal("SQLite.NET", new DatabaseLogic().GetProvidersByDatabaseName("SQLite").Single().Name);
        }

        [Fact]
        public void ShowFormReturnsTheStringTypedIntoTheSimpleDialog()
        {
            var provider = new MySqlNetConnectionStringProvider();
            DialogResult result = ShowAndAnswer(provider, form =>
            {
                form.SetField(DataKey.Server, "127.0.0.1");
                form.SetField(DataKey.Database, "daltest");
                form.SetField(DataKey.UserId, "dal");
                form.SetField(DataKey.Password, "dal");
                // Accept closes the dialog with OK. ShowForm returns that result and stores the
                // built string, with its parts in the order Server, Database, Uid, Pwd.
                form.Accept();
            });

            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("Server=127.0.0.1; Database=daltest; Uid=dal; Pwd=dal", provider.ConnectionString);
            using (var connection = new MySqlConnection(provider.ConnectionString))
            {
                // Opening a connection shows that the driver accepts the string, not only that its
                // text matches.
                connection.Open();
                Assert.Equal("daltest", connection.Database);
            }
        }

        [Fact]
        public void ThePostgreSqlStringOpensWithTheDriver()
        {
            var provider = new PostgreSqlDotConnectConnectionStringProvider();
            // The string built by this provider is handed to the Npgsql driver to check that the
            // driver accepts it.
            ShowAndAnswer(provider, form =>
            {
                form.SetField(DataKey.Server, "127.0.0.1");
                form.SetField(DataKey.Database, "daltest");
                form.SetField(DataKey.UserId, "dal");
                form.SetField(DataKey.Password, "dal");
                form.Accept();
            });

            using (var connection = new NpgsqlConnection(provider.ConnectionString))
            {
                connection.Open();
                Assert.Equal("daltest", connection.Database);
            }
        }

        [Fact]
        public void AnExistingStringIsShownAndCancelLeavesItUnchanged()
        {
            var provider = new SqliteConnectionStringProvider { ConnectionString = "Data Source=/tmp/x.db; Version=3" };
            string shown = null;
            DialogResult result = ShowAndAnswer(provider, form =>
            {
                // The field is read while the dialog is open, showing that the existing string was
                // parsed into its fields; Data Source comes back as the Database field.
                shown = form.GetField(DataKey.Database);
                // Cancel must leave the provider's ConnectionString unchanged.
                form.DialogResult = DialogResult.Cancel;
            });

            Assert.Equal(DialogResult.Cancel, result);
            Assert.Equal("/tmp/x.db", shown);
            Assert.Equal("Data Source=/tmp/x.db; Version=3", provider.ConnectionString);
        }

        [Fact]
        public void TheTrustedDialogDropsUserAndPasswordForATrustedConnection()
        {
            var provider = new SqlServerNetConnectionStringProvider();
            ShowAndAnswer(provider, form =>
            {
                form.SetField(DataKey.Server, "db1");
                form.SetField(DataKey.Database, "Sales");
                form.SetField(DataKey.UserId, "sa");
                form.SetField(DataKey.Password, "pw");
                ((Trusted)form).IsTrusted = true;
                form.Accept();
            });
            // With the flag on, the user and password that were typed are left out of the built
            // string.
            Assert.Equal("Server=db1; Database=Sales; Trusted_Connection=True", provider.ConnectionString);

            ShowAndAnswer(provider, form =>
            {
                // The second showing reads the trusted flag back from the stored string.
                Assert.True(((Trusted)form).IsTrusted);
                ((Trusted)form).IsTrusted = false;
                form.Accept();
            });
            // The provider kept the user and password from the first showing even though they were
            // not written, so they return once the flag is off.
            Assert.Equal("Server=db1; Database=Sales; User ID=sa; Password=pw", provider.ConnectionString);

            // a parsed trusted flag is read in any case, as a yes/no, or left out
            foreach (string flag in new[] { "false", "no", "" })
            {
                var parsed = new SqlServerNetConnectionStringProvider();
                // "false", "no" and an empty flag all build a string without Trusted_Connection.
                parsed.ParseConnectionString("Server=db1;Database=Sales;User ID=sa;Password=pw;Trusted_Connection=" + flag);
                Assert.Equal("Server=db1; Database=Sales; User ID=sa; Password=pw", parsed.BuildConnectionString());
            }
            var yes = new SqlServerNetConnectionStringProvider();
            yes.ParseConnectionString("Server=db1;Database=Sales;Trusted_Connection=yes");
            // A "yes" flag is written back as given and is not rewritten to True.
            Assert.Equal("Server=db1; Database=Sales; Trusted_Connection=yes", yes.BuildConnectionString());
        }

        [Fact]
        public void TheOracleDialogBuildsTheDescriptorAndParsesItBack()
        {
            var provider = new OracleNetConnectionStringProvider();
            ShowAndAnswer(provider, form =>
            {
                form.SetField(DataKey.Database, "orahost");
                // For this provider the Database field holds the host and the Server field holds
                // the service name, as HOST and SERVICE_NAME in the expected descriptor show.
                form.SetField(DataKey.Server, "ORCL");
                form.SetField(DataKey.UserId, "scott");
                form.SetField(DataKey.Password, "tiger");
                // PORT is an advanced option; it appears inside the ADDRESS part of the
                // descriptor.
                form.SetAdvanced("PORT", "1600");
                form.Accept();
            });
            // The whole descriptor goes into Data Source, and every part ends with ';' instead of
            // the "; " separator the other providers use.
            Assert.Equal("Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=orahost)(PORT=1600)))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME=ORCL)));User Id=scott;Password=tiger;", provider.ConnectionString);

            var parsed = new OracleNetConnectionStringProvider();
            parsed.ParseConnectionString(provider.ConnectionString);
            Assert.Equal("orahost", parsed.GetValue(DataKey.Database));
            Assert.Equal("tiger", parsed.GetValue(DataKey.Password));
            Assert.Equal("1600", parsed.Advanced["PORT"].Data);
        }

        [Fact]
        public void TestReportsAProviderThatCannotTestAndAServerThatRefuses()
        {
            // ShowMessages is off, so Test returns its message instead of showing a message box
            // that would block the test.
            var sqlite = new Simple(new SqliteConnectionStringProvider()) { ShowMessages = false };
            Assert.Equal("Testing is not supported for SQLite.NET", sqlite.Test());

            var sqlServer = new Trusted(new SqlServerNetConnectionStringProvider()) { ShowMessages = false };
            sqlServer.SetField(DataKey.Server, "127.0.0.1,1");
            sqlServer.SetField(DataKey.UserId, "sa");
            // A non-null result is the failure text reported for a server that does not accept the
            // connection.
            Assert.NotNull(sqlServer.Test());
        }

        /// <summary>
        /// Opens the dialog as the programs do (DatabaseLogic.ShowForm) and answers it once it shows
        /// </summary>
        internal static DialogResult ShowAndAnswer(BaseConnectionStringProvider provider, Action<ConnectionForm> answer)
        {
            // A Windows Forms timer is used because its Tick runs on the UI thread inside the
            // dialog's modal loop, where the form can be touched.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<ConnectionForm>().FirstOrDefault();
                // Ticks that come before the dialog is visible just wait for the next one. Once
                // the dialog is found, the timer is stopped first, so the callback runs only once.
                if (form == null || !form.Visible)
                    return;
                timer.Stop();
                answer(form);
            };
            timer.Start();
            try
            {
                return new DatabaseLogic().ShowForm(provider);
            }
            finally
            {
                // The timer is disposed in finally, so even if ShowForm throws, it cannot answer a
                // dialog opened by a later test.
                timer.Dispose();
            }
        }
    }
}
