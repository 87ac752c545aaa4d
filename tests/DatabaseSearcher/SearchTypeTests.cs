/*
 * Checks the SearchDataType picked for typical terms: wildcard text, an integer, a decimal, an ISO
 * date and a GUID, and that forcing string overrides number detection.
 */
using KellermanSoftware.DatabaseSearcher.Logic;
using TortaliaSoftware.DatabaseSearcher.Entities;
using Xunit;

namespace Tests.DatabaseSearcher
{
    /// <summary>
    /// The kind of value a search term is decides which columns are searched.
    /// </summary>
    public class SearchTypeTests
    {
        [Theory]
        [InlineData(false, "%hotmail.com%", SearchDataType.String)]
        [InlineData(false, "42", SearchDataType.Integer)]
        [InlineData(false, "20.25", SearchDataType.Real)]
        [InlineData(false, "2020-01-05", SearchDataType.Date)]
        [InlineData(false, "6f9619ff-8b86-d011-b42d-00c04fc964ff", SearchDataType.GUID)]
        [InlineData(true, "42", SearchDataType.String)]
        public void SearchTermKindIsDetermined(bool forceString, string term, SearchDataType expected)
        {
            Assert.Equal(expected, DatabaseCommon.DetermineSearchDataType(forceString, term));
        }
    }
}
