/*
 * View contract for filling a project from a database: it holds the provider, server, database and
 * connection string, the table and field lists and the selected table. It also offers a pick list,
 * a connection dialog, warnings and callbacks for connection results.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetDataAccessLayer;
using System.Collections.Generic;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Views
{

    public interface IFillFromDatabaseView 
    {

        BaseDatabaseProvider Provider { get; set; }

        List<Table> Tables { get; set; }

        Table SelectedTable { get; set; }

        List<Field> Fields { get; set; }

        string DatabaseName { get; set; }

        string ServerName { get; set; }

        string ConnectionString { get; set; }

        string ShowPickList(PickListParameters parms);
      


        bool ShowConnectionDialog(bool createDatabaseMode);

        void MessageBoxWarning(string text, string caption);

        void FillConnections(List<ConnectionInfo> infos, string selected);

        /// <summary>
        /// ConnectionGood takes no argument, while ConnectionBad receives the error message to
        /// show.
        /// </summary>
        void ConnectionGood();

        void ConnectionBad(string errorMessage);

        /// <summary>
        /// Select all tables in the list view
        /// </summary>
        void SelectAllTables();

    }
}
