using System.Linq.Expressions;

namespace IQToolkit
{
    /// <summary>
    /// A provider that can return the text of queries says it implements this interface
    /// </summary>
    public interface IQueryText
    {
        /// <summary>
        /// Get the query text without executing it.
        /// </summary>
        string GetQueryText(Expression expression);
    }
}
