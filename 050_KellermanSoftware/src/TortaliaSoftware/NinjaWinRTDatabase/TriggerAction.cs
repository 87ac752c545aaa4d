namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    ///     When a trigger is executed
    /// </summary>
    public enum TriggerAction
    {
        /// <summary>
        /// Before and after points for insert and update, but only an after point for delete.
        /// </summary>
        BeforeInsert = 0,
        AfterInsert = 1,
        BeforeUpdate = 2,
        AfterUpdate = 3,
        AfterDelete = 4
    }
}
