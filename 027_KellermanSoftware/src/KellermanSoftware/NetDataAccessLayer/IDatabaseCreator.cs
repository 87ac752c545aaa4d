namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Database support for file based databases
    /// </summary>    
    internal interface IDatabaseCreator
    {
        /// <summary>
        /// Check if the database exists
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        bool DatabaseExists(string filePath);

        /// <summary>
        /// Create database
        /// </summary>
        /// <param name="filePath"></param>
        void CreateDatabase(string filePath);
    }
}
