namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Different automatic events that can take place 
    /// </summary>
    public enum TriggerAction
    {
        /// <summary>
        /// Before inserts
        /// </summary>
        BeforeInsert,

        /// <summary>
        /// After inserts
        /// </summary>
        AfterInsert,

        /// <summary>
        /// Before an update
        /// </summary>
        BeforeUpdate,

        /// <summary>
        /// After an update
        /// </summary>
        AfterUpdate,

        /// <summary>
        /// After a delete
        /// </summary>
        AfterDelete,
    }
}
