/*
 * Runs stored procedures for providers whose database has them. Each call builds its command
 * through CreateSprocCommand, runs it inside a using block, and rethrows any failure as the
 * exception NewSqlException builds from the procedure name and parameters. The one-argument
 * overloads pass no parameters to the two-argument ones, which subclasses may override.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// A provider whose database has stored procedures: runs them with CommandType.StoredProcedure.
    /// </summary>
    public abstract class BaseStoredProcedureProvider : BaseDatabaseProvider, IStoredProcedureProvider
    {
        protected BaseStoredProcedureProvider(string providerInvariantName, string assemblyName, string connectionTypeName, string commandTypeName)
            : base(providerInvariantName, assemblyName, connectionTypeName, commandTypeName)
        {
        }

        public abstract bool StoredProcedureExists(string storedProcedureName);

        protected virtual IDbCommand CreateSprocCommand(string storedProcedure, Dictionary<string, object> parameters)
        {
            // The base command is built with any dictionary parameters first, and only then is its
            // type switched, so the command text is taken as a procedure name.
            IDbCommand command = CreateCommand(storedProcedure, parameters);
            command.CommandType = CommandType.StoredProcedure;
            return command;
        }

        public int ExecuteNonQuerySproc(string storedProcedure)
        {
            // The cast is needed because a bare null fits both the Dictionary and the List
            // overloads, and the call would not compile.
            return ExecuteNonQuerySproc(storedProcedure, (Dictionary<string, object>)null);
        }

        public virtual int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parameters)
        {
            try
            {
                using (IDbCommand command = CreateSprocCommand(storedProcedure, parameters))
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The thrown exception carries the procedure name and parameters; the original
                // exception is handed to NewSqlException as well.
                throw NewSqlException(ex, storedProcedure, parameters);
            }
        }

        public virtual int ExecuteNonQuerySproc(string storedProcedure, List<IDbDataParameter> parameters)
        {
            try
            {
                // No dictionary is passed here; the ready-made parameter objects are added to the
                // command directly below.
                using (IDbCommand command = CreateSprocCommand(storedProcedure, null))
                {
                    // A null list throws inside the try, so it still comes out through
                    // NewSqlException.
                    foreach (IDbDataParameter parameter in parameters)
                        command.Parameters.Add(parameter);
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The list cannot be passed as a dictionary, so the wrapped exception names only
                // the procedure.
                throw NewSqlException(ex, storedProcedure, null);
            }
        }

        public object ExecuteScalarSproc(string storedProcedure)
        {
            return ExecuteScalarSproc(storedProcedure, null);
        }

        public virtual object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parameters)
        {
            try
            {
                using (IDbCommand command = CreateSprocCommand(storedProcedure, parameters))
                {
                    return command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                throw NewSqlException(ex, storedProcedure, parameters);
            }
        }

        public List<Dictionary<string, object>> LoadFromSproc(string storedProcedure)
        {
            return LoadFromSproc(storedProcedure, null);
        }

        public virtual List<Dictionary<string, object>> LoadFromSproc(string storedProcedure, Dictionary<string, object> parameters)
        {
            try
            {
                using (IDbCommand command = CreateSprocCommand(storedProcedure, parameters))
                {
                    // ReadRecords has to finish building its list before the using block disposes
                    // the command.
                    return ReadRecords(command);
                }
            }
            catch (Exception ex)
            {
                throw NewSqlException(ex, storedProcedure, parameters);
            }
        }
    }
}
