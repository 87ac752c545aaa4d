/*
 * Exposes a read-only MappingEntity through a single property.
 */
namespace IQToolkit.Data.Common
{
    public interface IHaveMappingEntity
    {
        MappingEntity Entity { get; }
    }
}
