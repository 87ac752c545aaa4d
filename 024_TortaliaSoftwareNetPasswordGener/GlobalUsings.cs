// LicensingLibrary is the suite's one copy in common/KellermanSoftware.Licensing; 024 names its namespace TortaliaSoftware.Licensing.
global using KellermanSoftware.Licensing;
