/*
 * Creates ADO.NET connections, commands and data adapters for a provider named only by strings, so
 * callers need no compile-time reference to the driver. The constructor first resolves the
 * concrete connection and command types by name through ReflectionHelper. If either type is
 * missing, it falls back to a DbProviderFactory registered under the invariant name. Each Create
 * method uses the resolved type when it has one and the factory otherwise, and
 * BaseDatabaseProvider calls CreateConnection whenever it needs a new connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace KellermanSoftware.NetCachingLibrary.DatabaseProviders
{
    internal sealed class ReflectionBasedDbFactory
    {
        private const string _exceptionMessageTemplate = "The IDbCommand and IDbConnection implementation in the assembly {0} could not be found. Ensure that the assembly {0} is located in the application directory or in the Global Assembly Cache.";

        private readonly Type _connectionType;
        private readonly Type _commandType;
        private readonly DbProviderFactory _dbProviderFactory;

        /// <summary>
        /// Filled in by CreateDataAdapter the first time it finds the property, and reused by later
        /// calls.
        /// </summary>
        PropertyInfo _factoryPropertyInfo;

        /// <summary>
        /// Passes a null invariant name, so with this overload a type that cannot be resolved
        /// always ends in a TypeLoadException instead of a factory lookup.
        /// </summary>
        public ReflectionBasedDbFactory(String assemblyName, String connectionTypeName, String commandTypeName)
            : this(null, assemblyName, connectionTypeName, commandTypeName)
        {

        }

        public ReflectionBasedDbFactory(String providerInvariantName, String assemblyName, String connectionTypeName, String commandTypeName)
        {
            _connectionType = ReflectionHelper.GetTypeFromAssembly(connectionTypeName, assemblyName, false);
            _commandType = ReflectionHelper.GetTypeFromAssembly(commandTypeName, assemblyName, false);

            // The fallback runs when either type is missing, but both fields keep what was
            // resolved. If only the connection type was found, CreateConnection still instantiates
            // it while CreateCommand goes to the factory.
            if (_connectionType == null || _commandType == null)
            {
                //Lets try to load from a registered provider factory

                if (String.IsNullOrEmpty(providerInvariantName))
                {
                    //Oops, we can't load it
                    throw new TypeLoadException(String.Format(ReflectionBasedDbFactory._exceptionMessageTemplate, assemblyName));
                }

                try
                {
                    _dbProviderFactory = DbProviderFactories.GetFactory(providerInvariantName);
                }
                catch
                {
                    // Any failure from GetFactory, such as an unregistered invariant name, is
                    // rethrown as this ArgumentException, and the underlying exception is not
                    // attached.
                    throw new ArgumentException(String.Format("Cannot load requested data provider: {0}", providerInvariantName));
                }
            }
        }

        public IDbConnection CreateConnection()
        {
            if (_connectionType != null)
            {
                // Needs a public parameterless constructor on the resolved type; the caller sets
                // the connection string afterwards.
                return (IDbConnection)Activator.CreateInstance(_connectionType);
            }
            else if (_dbProviderFactory != null)
            {
                return _dbProviderFactory.CreateConnection();
            }

            return null;
        }

        public IDbCommand CreateCommand()
        {
            if (_commandType != null)
            {
                return (IDbCommand)Activator.CreateInstance(_commandType);
            }
            else if (_dbProviderFactory != null)
            {
                return _dbProviderFactory.CreateCommand();
            }

            return null;
        }

        public DbDataAdapter CreateDataAdapter(DbConnection connection)
        {
            DbProviderFactory dbProviderFactory = null;

            // With no registered factory, the factory is read from the connection itself through
            // DbConnection's non-public DbProviderFactory property, which is found by name.
            if (_dbProviderFactory == null)
            {
                if (_factoryPropertyInfo == null)
                {
                    //get protected instance property DbProviderFactory
                    foreach (PropertyInfo property in typeof(DbConnection).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic))
                    {
                        if (property.Name == "DbProviderFactory")
                        {
                            _factoryPropertyInfo = property;
                            break;
                        }
                    }
                }

                dbProviderFactory = _factoryPropertyInfo.GetValue(connection, null) as DbProviderFactory;

                //no DbProviderFactory? wrapped connection?
                if (dbProviderFactory == null)
                {
                    // A connection whose property yields no factory gets no adapter, and the
                    // caller receives null rather than an exception.
                    return null;
                }
            }
            else
            {
                dbProviderFactory = _dbProviderFactory;
            }

            DbDataAdapter adapter = dbProviderFactory.CreateDataAdapter();

            if (adapter == null)
            {
                // A factory that exists but returns no adapter is reported as an exception, unlike
                // the null return above.
                throw new NotSupportedException("The current database provider does not support CreateDataAdapter");
            }

            return adapter;
        }
    }
}
