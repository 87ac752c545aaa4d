// The generator reads CSV with the CsvReports part's CsvReader (019).
global using KellermanSoftware.CsvReports;
