// Stand-in for IQToolkit's IUpdatable interfaces, which the library's IEntityTable extends (no members are called).
namespace IQToolkit
{
    public interface IUpdatable
    {
    }

    public interface IUpdatable<T> : IUpdatable
    {
    }
}
