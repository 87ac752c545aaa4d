namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// No BeforeDelete exists, so delete triggers run only after the delete.
    /// </summary>
    public enum TriggerAction
    {
        /// <summary>
        /// Execute the trigger before an insert
        /// </summary>
        BeforeInsert,

        /// <summary>
        /// Execute the trigger after an insert
        /// </summary>
        AfterInsert,

        /// <summary>
        /// Execute the trigger before an update
        /// </summary>
        BeforeUpdate,

        /// <summary>
        /// Execute the trigger after an update
        /// </summary>
        AfterUpdate,

        /// <summary>
        /// Execute the trigger after a delete
        /// </summary>
        AfterDelete
    }
}
