/*
 * Creates ADO.NET connections, commands and data adapters for a provider named by assembly and
 * type names. When either type cannot be loaded, it falls back to a DbProviderFactory looked up by
 * invariant name. The constructor resolves everything once. CreateConnection and CreateCommand
 * prefer the loaded type, then the factory, and otherwise return null. CreateDataAdapter needs a
 * connection when no factory was resolved, because it then reads the factory from that connection.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace TortaliaSoftware.NetDataAccessLayer
{
    internal sealed class ReflectionBasedDbFactory
    {
        //exception string templates
        private const string _exceptionMessageTemplate = "The IDbCommand and IDbConnection implementation in the assembly {0} could not be found. Ensure that the assembly {0} is located in the application directory or in the Global Assembly Cache.";

        private readonly Type _connectionType;
        private readonly Type _commandType;
        private readonly DbProviderFactory _dbProviderFactory = null;
        PropertyInfo _factoryPropertyInfo = null;

        public ReflectionBasedDbFactory(string assemblyName, string connectionTypeName, string commandTypeName)
            : this(null, assemblyName, connectionTypeName, commandTypeName)
        {
        }

        public ReflectionBasedDbFactory(string providerInvariantName, string assemblyName, string connectionTypeName, string commandTypeName)
        {
            _connectionType = ReflectionHelper.GetTypeFromAssembly(connectionTypeName, assemblyName, false);
            _commandType = ReflectionHelper.GetTypeFromAssembly(commandTypeName, assemblyName, false);

            // The factory is looked up only when a type is missing. A type that did load is still
            // used by its Create method, while the factory serves the other one. With no invariant
            // name given, construction fails.
            if ((_connectionType == null) || (_commandType == null))
            {
                if (String.IsNullOrEmpty(providerInvariantName))
                    throw new TypeLoadException(string.Format(_exceptionMessageTemplate, /* 0 */ assemblyName));
                else
                {
                    // Any failure in the factory lookup becomes an ArgumentException that names
                    // the provider, and the original exception is discarded.
                    try
                    {
                        _dbProviderFactory = DbProviderFactories.GetFactory(providerInvariantName);
                    }
                    catch
                    {
                        throw new ArgumentException(String.Format("Cannot load requested data provider: {0}", providerInvariantName));
                    }
                }
            }
        }

        public IDbConnection CreateConnection()
        {

            if (_connectionType != null)
                return (IDbConnection)Activator.CreateInstance(_connectionType);

            if (_dbProviderFactory != null)
                return _dbProviderFactory.CreateConnection();

            return null;  //Assume the given connection object is of correct type.
        }

        public IDbCommand CreateCommand()
        {

            if (_commandType != null)
                return (IDbCommand)Activator.CreateInstance(_commandType);

            if (_dbProviderFactory != null)
                return _dbProviderFactory.CreateCommand();

            return null;

        }

        public DbDataAdapter CreateDataAdapter(DbConnection connection)
        {
            DbProviderFactory factory = null;

            if (_dbProviderFactory == null)
            {
                // DbConnection's DbProviderFactory property is non-public, so it is found by
                // reflection on the first call and cached for later calls on this instance.
                if (_factoryPropertyInfo == null)
                {
                    foreach (PropertyInfo info in typeof(DbConnection).GetProperties(BindingFlags.NonPublic | BindingFlags.Instance))
                    {
                        if (info.Name == "DbProviderFactory")
                        {
                            _factoryPropertyInfo = info;
                            break;
                        }
                    }
                }


                // The connection must be non-null here. A connection that reports no factory
                // yields null rather than an adapter.
                factory = _factoryPropertyInfo.GetValue(connection, null) as DbProviderFactory;
                if (factory == null)
                    return null;

            }
            else
            {
                factory = _dbProviderFactory;
            }
            
            DbDataAdapter da = factory.CreateDataAdapter();

            // A factory that cannot build adapters returns null, which is turned into a
            // NotSupportedException.
            if (da == null)
            {
                throw new NotSupportedException("The current database provider does not support CreateDataAdapter");
            }

            return da;
        }
    }
}
