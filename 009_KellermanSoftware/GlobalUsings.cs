// ConvertLogic is shared from CsvReports (019), which makes its internals visible to this assembly.
global using ConvertLogic = KellermanSoftware.CsvReports.ConvertLogic;
