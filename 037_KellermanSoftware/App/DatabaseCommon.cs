using System;
using System.Collections.Generic;
using TortaliaSoftware.NetCodeGenerator.Logic.Presenters;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    /// <summary>
    /// Connections of the saved connection list: their data helper, a connection test, the server's
    /// databases, and the kind of value a search term is. The provider list and switch are the code
    /// generator's (008's FillFromDatabasePresenter), one copy serving both programs.
    /// </summary>
    static class DatabaseCommon
    {
        public static List<string> GetListOfProviders()
        {
            return FillFromDatabasePresenter.GetListOfProviders();
        }

        public static DataHelper DataHelperFactory(ConnectionEntity entity)
        {
            BaseDatabaseProvider provider = FillFromDatabasePresenter.ProviderFactory(entity.ProviderType);
            provider.ConnectionString = entity.ConnectionString;
            return new DataHelper(provider);
        }

        /// <summary>
        /// Empty when the connection opens, else why it does not.
        /// </summary>
        public static string ConnectTest(ConnectionEntity entity)
        {
            try
            {
                return DataHelperFactory(entity).Provider.ConnectionValid() ?? string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public static List<string> GetDatabaseList(ConnectionEntity entity)
        {
            return DataHelperFactory(entity).Provider.GetDatabases();
        }

        public static SearchDataType DetermineSearchDataType(bool forceStringSearch, string searchTerm)
        {
            if (forceStringSearch || string.IsNullOrEmpty(searchTerm))
                return SearchDataType.String;

            if (long.TryParse(searchTerm, out _))
                return SearchDataType.Integer;

            if (StringUtil.IsDecimal(searchTerm))
                return SearchDataType.Real;

            if (StringUtil.IsDate(searchTerm))
                return SearchDataType.Date;

            if (Guid.TryParse(searchTerm, out _))
                return SearchDataType.GUID;

            return SearchDataType.String;
        }
    }
}
