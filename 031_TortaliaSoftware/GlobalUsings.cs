// The library calls the TortaliaSoftware.Common helpers (Util, Logger), which are the suite's KellermanSoftware.Common,
// and the licence check of KellermanSoftware.Licensing: these usings join the names.
global using KellermanSoftware.Common;
global using KellermanSoftware.Licensing;

// Named in using directives; its helpers stand under KellermanSoftware.Common.
namespace TortaliaSoftware.Common { }
