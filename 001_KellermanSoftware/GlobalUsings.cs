// The report rules are the ExcelReports part's Configuration (039), one class for both report generators.
global using Configuration = KellermanSoftware.ExcelReports.Configuration;
