/*
 * Wraps single framework and library calls (combining paths, checking a database's open state,
 * opening a connection, adding a SQLite parameter, running a reader, deriving bytes, parsing an
 * enum) in static methods marked SecuritySafeCritical. The methods share no state and need no call
 * order.
 */
using TortaliaSoftware.NinjaDatabasePro;
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Security;
using System.Security.Cryptography;

internal sealed class CallHelper
{
    [SecuritySafeCritical]
    internal static string CombinePath(string path1, string path2)
    {
        return Path.Combine(path1, path2);
    }

    [SecuritySafeCritical]
    internal static bool IsDatabaseOpen(NinjaDbPro database)
    {
        return database.IsDatabaseOpen;
    }

    [SecuritySafeCritical]
    internal static void OpenConnection(DbConnection connection)
    {
        connection.Open();
    }

    [SecuritySafeCritical]
    internal static int AddParameter(SQLiteParameterCollection parameters, SQLiteParameter parameter)
    {
        return parameters.Add(parameter);
    }

    [SecuritySafeCritical]
    internal static SQLiteDataReader ExecuteReader(SQLiteCommand command)
    {
        // The "as" cast yields null instead of throwing if the reader is not a SQLiteDataReader.
        return command.ExecuteReader() as SQLiteDataReader;
    }

    [SecuritySafeCritical]
    internal static byte[] GetBytes(DeriveBytes deriveBytes, int count)
    {
        return deriveBytes.GetBytes(count);
    }

    [SecuritySafeCritical]
    internal static object ParseEnum(Type enumType, string value, bool ignoreCase)
    {
        // Enum.Parse throws rather than returning null when the value names no member of enumType.
        return Enum.Parse(enumType, value, ignoreCase);
    }
}
