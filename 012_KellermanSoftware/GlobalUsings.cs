// The dialog calls the shared helpers (StringUtil, ConvertUtil) of the common library.
global using KellermanSoftware.Common;
