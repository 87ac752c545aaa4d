/*
 * Builds ADO.NET connections and data adapters for a query provider type. Each of seven known
 * provider classes is mapped to an assembly name, a reference assembly and the full names of its
 * connection and command types, and those names are handed to a ReflectionBasedDbFactory.
 * Factories are cached per provider type in a static dictionary shared by both methods.
 * CreateDataAdapter only reads that cache, so CreateConnection must have succeeded once for a
 * provider type before CreateDataAdapter can return anything but null.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using IQToolkit.Data.Access;
using IQToolkit.Data.MySql;
using IQToolkit.Data.Oracle;
using IQToolkit.Data.SQLite;
using IQToolkit.Data.VistaDb;

namespace KellermanSoftware.NetDataAccessLayer.IQToolkit.Data
{
    static class ConnectionFactory
    {
        /// <summary>
        /// One factory per provider type; entries are added by CreateConnection and never removed
        /// here.
        /// </summary>
        readonly static Dictionary<Type, ReflectionBasedDbFactory> _dbFactories = new Dictionary<Type, ReflectionBasedDbFactory>();

        /// <summary>
        /// Uses the cached factory when present; otherwise it picks the provider's names, builds
        /// and caches a factory, then returns that factory's connection. Throws
        /// InvalidOperationException for a provider type outside the chain below.
        /// </summary>
        public static DbConnection CreateConnection(Type providerType)
        {
            if (_dbFactories.ContainsKey(providerType))
            {
                return (DbConnection)_dbFactories[providerType].CreateConnection();
            }

            string assemblyName;
            string referenceAssembly;
            string connectionTypeName;
            string commandTypeName;

            // Each branch sets all four names; the SQL Server and Access branches both use
            // System.Data as the reference assembly.
            if (providerType == typeof(global::IQToolkit.Data.SqlServer.SqlQueryProvider))
            {
                assemblyName = "System.Data.SqlClient";
                referenceAssembly = "System.Data";
                connectionTypeName = "System.Data.SqlClient.SqlConnection";
                commandTypeName = "System.Data.SqlClient.SqlCommand";
            }
            else if (providerType == typeof(SQLiteQueryProvider))
            {
                assemblyName = "System.Data.SQLite";
                referenceAssembly = "System.Data.SQLite";
                connectionTypeName = "System.Data.SQLite.SQLiteConnection";
                commandTypeName = "System.Data.SQLite.SQLiteCommand";
            }
            else if (providerType == typeof(VistaDbQueryProvider))
            {
                assemblyName = "VistaDB.4";
                referenceAssembly = "VistaDB.4";
                connectionTypeName = "VistaDB.Provider.VistaDBConnection";
                commandTypeName = "VistaDB.Provider.VistaDBCommand";
            }
            else if (providerType == typeof(OracleQueryProvider))
            {
                assemblyName = "Oracle.DataAccess.Client";
                referenceAssembly = "Oracle.DataAccess";
                connectionTypeName = "Oracle.DataAccess.Client.OracleConnection";
                commandTypeName = "Oracle.DataAccess.Client.OracleCommand";
            }
            else if (providerType == typeof(MySqlQueryProvider))
            {
                assemblyName = "MySql.Data.MySqlClient";
                referenceAssembly = "MySql.Data";
                connectionTypeName = "MySql.Data.MySqlClient.MySqlConnection";
                commandTypeName = "MySql.Data.MySqlClient.MySqlCommand";
            }
            else if (providerType == typeof(AccessQueryProvider))
            {
                assemblyName = "System.Data.OleDb";
                referenceAssembly = "System.Data";
                connectionTypeName = "System.Data.OleDb.OleDbConnection";
                commandTypeName = "System.Data.OleDb.OleDbCommand";
            }
            else if (providerType == typeof(global::IQToolkit.Data.Firebird.FirebirdQueryProvider))
            {
                assemblyName = "FirebirdSql.Data.FirebirdClient";
                referenceAssembly = "FirebirdSql.Data.FirebirdClient";
                connectionTypeName = "FirebirdSql.Data.FirebirdClient.FbConnection";
                commandTypeName = "FirebirdSql.Data.FirebirdClient.FbCommand";
            }
            else
            {
                throw new InvalidOperationException(string.Format("Unable to deduce ADO provider for '{0}'", providerType.Name));
            }

            var dbf = new ReflectionBasedDbFactory(assemblyName, referenceAssembly, connectionTypeName, commandTypeName);

            // Caching here lets later calls for the same provider type return from the lookup at
            // the top instead of repeating this selection.
            _dbFactories.Add(providerType, dbf);

            return (DbConnection)dbf.CreateConnection();
        }

        /// <summary>
        /// Returns null when no factory is cached for the provider type; otherwise the cached
        /// factory builds the adapter for the given connection.
        /// </summary>
        public static DbDataAdapter CreateDataAdapter(Type providerType, DbConnection connection)
        {
            if (!_dbFactories.ContainsKey(providerType))
            {
                return null;
            }

            return _dbFactories[providerType].CreateDataAdapter(connection);
        }
    }
}
