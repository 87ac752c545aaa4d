using System.Collections.Generic;
using KellermanSoftware.ManagedConnectionDialog.ConnectionStringProviders;

namespace KellermanSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// A list of database providers
    /// </summary>
    public class Database
    {
        public Database(string name) 
        {
            Name = name;
            Providers = new List<BaseConnectionStringProvider>();
        }

        /// <summary>
        /// The name of the database
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A list of providers to populate the provider methods
        /// </summary>
        public List<BaseConnectionStringProvider> Providers { get; set; }
    }
}
