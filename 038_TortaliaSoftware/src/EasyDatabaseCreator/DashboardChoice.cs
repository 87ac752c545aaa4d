namespace TortaliaSoftware.EasyDatabaseCreator
{
    /// <summary>
    /// Choice user makes on dashboard
    /// </summary>
    public enum DashboardChoice
    {
        /// <summary>
        /// Cancel is zero, so an unset or default choice reads as cancel.
        /// </summary>
        Cancel = 0,
        NewProject = 1,
        OpenRecentProject = 2,
        OpenOtherProject = 3,
        OpenRecentDatabase = 4,
        OpenOtherDatabase = 5
    }
}
