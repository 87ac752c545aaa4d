// CsvWriter stands under TortaliaSoftware.CsvReports, CsvReader under KellermanSoftware.CsvReports: one
// library. ApplicationSettings is 033's (KellermanSoftware.CheapReportsForShopify), shared.
global using TortaliaSoftware.CsvReports;
global using KellermanSoftware.CheapReportsForShopify;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
