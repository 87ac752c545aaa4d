// The tool stands under two namespace names: SearchLogic, SearchParams and SearchResults
// (KellermanSoftware.UnusedStoredProcedures) use Sproc, SqlHelper and BaseBusiness
// (TortaliaSoftware.UnusedStoredProcedures). The TortaliaSoftware.Common helpers are the suite's
// KellermanSoftware.Common.
global using KellermanSoftware.Common;
global using KellermanSoftware.UnusedStoredProcedures;
global using TortaliaSoftware.UnusedStoredProcedures;

namespace TortaliaSoftware.Common { }
