/*
 * Sets up connection string providers for a family of versioned database-file formats. The
 * abstract base constructor adds the shared help entries and maps the standard Database and
 * Password keys to the keywords "Data Source" and "Password". It then registers the open-mode,
 * pooling and transaction options with their defaults. Each version subclass passes its display
 * name to the base and sets only its default file extension and file dialog filter.
 */
using System;
using System.Collections.Generic;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Provides simple support for VistaDB providers
    /// </summary>
    public abstract class BaseVistaDbConnectionStringProvider : BaseConnectionStringProvider
    {
        public BaseVistaDbConnectionStringProvider(string name)
            : base(name)
        {
            HelpList.Add("http://www.gibraltarsoftware.com/Support/VistaDB/Documentation");
            HelpList.Add("http://www.connectionstrings.com/vistadb/");
            // Only Database and Password are mapped, so there is no Server or UserId entry for
            // these providers.
            DataProperties.Add(new DataProperty(DataKey.Database, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            AddAdvanced("Open Mode", new List<string>() { "ExclusiveReadWrite", "ExclusiveReadOnly", "NonExclusiveReadWrite", "SharedReadOnly" }, "ExclusiveReadWrite");
            // This string must match the name given to AddAdvanced on the line above exactly,
            // since the option is referred to by its name.
            AlwaysAdvanced.Add("Open Mode");
            AddAdvanced("Pooling", "True");
            // The pool sizes are stored as text defaults, and Min Pool Size (10) must stay no
            // larger than Max Pool Size (30).
            AddAdvanced("Min Pool Size", "10");
            AddAdvanced("Max Pool Size", "30");
            AddAdvanced("Transaction Mode", new List<string>() { "on", "off", "ignore" }, "on");
        }

        #region Overrides
        public override DialogType DialogType
        {
            get
            {
                // Selects the layout that DialogType.Simple describes, which has a plain user name
                // and password.
                return DialogType.Simple;
            }
        }

        public override void TestConnection()
        {
            throw new NotImplementedException();
        }
        #endregion
    }

    /// <summary>
    /// Provides a complete provider for VistaDB 6 Files
    /// </summary>
    public class VistaDb6ConnectionStringProvider : BaseVistaDbConnectionStringProvider
    {
        public VistaDb6ConnectionStringProvider()
            : base("VistaDB Version 6 ADO.NET Provider")
        {
            DefaultFileExtension = ".vdb6";
            // The filter alternates descriptions and patterns separated by '|', which gives two
            // choices here: version 6 files and all files.
            FileFilter = "VistaDB Version 6 Files (*.vdb6)|*.vdb6|All Files (*.*)|*.*";
        }
    }

    /// <summary>
    /// Provides a complete provider for VistaDB 5 Files
    /// </summary>
    public class VistaDb5ConnectionStringProvider : BaseVistaDbConnectionStringProvider
    {
        public VistaDb5ConnectionStringProvider()
            : base("VistaDB Version 5 ADO.NET Provider")
        {
            DefaultFileExtension = ".vdb5";
            FileFilter = "VistaDB Version 5 Files (*.vdb5)|*.vdb5|All Files (*.*)|*.*";
        }
    }

    /// <summary>
    /// Provides a complete provider for VistaDB 4 Files
    /// </summary>
    public class VistaDb4ConnectionStringProvider : BaseVistaDbConnectionStringProvider
    {
        public VistaDb4ConnectionStringProvider()
            : base("VistaDB Version 4 ADO.NET Provider")
        {
            DefaultFileExtension = ".vdb4";
            FileFilter = "VistaDB Version 4 Files (*.vdb4)|*.vdb4|All Files (*.*)|*.*";
        }
    }
}
