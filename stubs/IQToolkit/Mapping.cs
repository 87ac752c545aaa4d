// Stand-in for IQToolkit's MappingEntity and QueryExecutor, named by the library's interfaces (no members are called).
namespace IQToolkit.Data.Common
{
    public abstract class MappingEntity
    {
    }

    public abstract class QueryExecutor
    {
    }
}
