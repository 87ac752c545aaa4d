/*
 * Describes one saved connection: its name, provider type, connection string and chosen databases.
 * The constructor makes all four non-null.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.DatabaseSearcher.Entities
{
    public class ConnectionEntity
    {
        public ConnectionEntity()
        {
            this.ConnectionName = string.Empty;
            this.ProviderType = string.Empty;
            this.ConnectionString = string.Empty;
            this.SelectedDatabases = new List<string>();
        }

        public string ConnectionName { get; set; }

        public string ProviderType { get; set; }

        public string ConnectionString { get; set; }

        public List<string> SelectedDatabases { get; set; }
    }
}
