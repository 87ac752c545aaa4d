/*
 * Configures a provider for Microsoft Access database files through OLE DB: its constructor fills
 * the base class's help, data property, advanced and override collections and sets the file dialog
 * filter, and it reports a simple dialog.
 */
#region

using System;
using System.Windows.Forms;

#endregion

namespace KellermanSoftware.ManagedConnectionDialog.Providers
{
    public class MicrosoftAccessOle12Provider : BaseProvider
    {
        public MicrosoftAccessOle12Provider()
            : base(ProviderType.MicrosoftAccessOle12)
        {
            HelpList.Add(Resources.MicrosoftAccessOle12ProviderGuiUri);
            DataProperties.Add(new DataProperty(DataKey.Database, "Database:"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Jet OLEDB:Database Password:"));

            AddAdvanced("Database:", "Mode");
            AddAdvanced(Resources.CachePassword, "Jet OLEDB:Don't Copy Locale on Compact");
            AlwaysAdvanced.Add(Resources.ReadOnly);

            PropertyOverrides.Add(DataKey.Password, Resources.PasswordText);

            // The filter string alternates display text and patterns separated by pipes, so the
            // first pair matches both .mdb and .accdb files.
            FileFilter = "Microsoft Office Database Files(*.mdb;*.accdb)|*.mdb;*.accdb|All(*.*)|*.*";
        }

        #region Base Provider Overrides

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }

        #endregion

        /// <summary>
        /// Holds one advanced setting as its type, name and description.
        /// </summary>
        internal sealed class AdvancedEntry
        {
            internal AdvancedType Type;
            internal string Name;
            internal string Description;
        }
    }
}
