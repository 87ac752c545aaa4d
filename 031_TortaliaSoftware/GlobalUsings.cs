// The library stands under two namespace names (TortaliaSoftware.NetEmailValidation and, for the custom user
// messages of the later version, KellermanSoftware.NetEmailValidation), and calls the TortaliaSoftware.Common
// helpers (Util, Logger), which are the suite's KellermanSoftware.Common: these usings join the names.
global using KellermanSoftware.Common;
global using KellermanSoftware.Licensing;
global using KellermanSoftware.NetEmailValidation;
global using TortaliaSoftware.NetEmailValidation;

// Named in using directives; its helpers stand under KellermanSoftware.Common.
namespace TortaliaSoftware.Common { }
