/*
 * Describes a database connection. ConnectionName builds a display label; for example, provider
 * "SqlServer", server "local" and database "Sales" give "SqlServer - local Sales".
 */
namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

public class ConnectionInfo
{
    public string ConnectionName => $"{ProviderName} - {ServerName} {DatabaseName}";

    public string ProviderName { get; set; }

    public string ServerName { get; set; }

    public string DatabaseName { get; set; }

    public string ConnectionString { get; set; }
}
