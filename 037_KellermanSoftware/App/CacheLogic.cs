using TortaliaSoftware.NetCodeGenerator.Logic;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    /// <summary>
    /// The schema cache of the code generator (008's SchemaCacheLogic: one class serving both),
    /// kept in this program's own data folder.
    /// </summary>
    class CacheLogic : SchemaCacheLogic
    {
        public CacheLogic() : base(Util.GetAppDataDirectory())
        {
        }
    }
}
