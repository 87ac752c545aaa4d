/*
 * Declares a single method that returns a QueryExecutor.
 */
using KellermanSoftware.NetDataAccessLayer;

namespace IQToolkit.Data.Common
{
    public interface ICreateExecutor
    {
        QueryExecutor CreateExecutor();
    }
}
