namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// The type of maintenance fields
    /// </summary>    
    public enum MaintenanceFieldType : int
    {
        /// <summary>
        /// Field for create date
        /// </summary>
        CreateDate = 0,

        /// <summary>
        /// Field for create user
        /// </summary>
        CreateUser = 1,

        /// <summary>
        /// Field for update date
        /// </summary>
        UpdateDate = 2,

        /// <summary>
        /// Field for update user
        /// </summary>
        UpdateUser = 3,

        /// <summary>
        /// Field for Machine Name
        /// </summary>
        MachineName = 4
    }
}
