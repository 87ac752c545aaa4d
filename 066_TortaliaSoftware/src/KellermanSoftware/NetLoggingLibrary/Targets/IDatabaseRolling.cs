namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Implements methods for clearing the maximum number of entries when RollingStyle is DiscardMaxLogEntries
    /// </summary>
    public interface IDatabaseRolling
    {
        /// <summary>
        /// On the next write to the log, drop the previous entries  (Delete where Id &lt;= MaximumEntriesForRolling)
        /// </summary>
        void RollMaxEntries();
    }
}
