/*
 * Contract for finding where search criteria match inside a file's text, for one search expression
 * type.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.FileSearchLibrary.LocationMatching
{
    internal interface ILocationMatchLogic
    {
        SearchExpressionType SearchExpressionType { get; }

        List<MatchLocation> GetMatchLocations(SearchParms searchParms, string fileText);
    }
}
