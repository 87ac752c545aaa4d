/*
 * Describes the Firebird .NET provider to the connection dialog: the constructor hands the
 * provider name to BaseProvider, then fills the inherited lists with help pages, the four core
 * fields and the advanced options. Each core field pairs a DataKey with the keyword it is written
 * as, so DataKey.Server becomes Data Source.
 */
using System;
using System.Windows.Forms;

namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    //http://www.firebirdsql.org/en/net-provider/
    // Initial Catalog=Test;Data Source=localhost; User Id=SYSDBA;Password=masterkey;Server Type=0;Character Set=NONE;Pooling=true;Min Pool Size=0;Max Pool Size=100;
    public class FirebirdProvider : BaseProvider
    {
        public FirebirdProvider()
            : base("FirebirdSql.Data.FirebirdClient")
        {
            base.HelpList.Add("http://www.connectionstrings.com/firebirdsql-net-provider/");
            base.HelpList.Add("http://sourceforge.net/projects/firebird/?source=dlp");
            base.HelpList.Add("http://www.firebirdsql.org/manual/");
            base.HelpList.Add("http://www.firebirdsql.org/en/odbc.net/");
            // Keyword spellings follow the sample connection string above the class, such as Data
            // Source and Initial Catalog.
            base.DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            base.DataProperties.Add(new DataProperty(DataKey.Database, "Initial Catalog"));
            base.DataProperties.Add(new DataProperty(DataKey.UserId, "User Id"));
            base.DataProperties.Add(new DataProperty(DataKey.Password, "Password"));
            base.AddAdvanced("User ID", "User ID");
            // Array overloads offer a fixed set of choices; the leading digit of each entry
            // matches the Server Type number seen in the sample string.
            base.AddAdvanced("ServerType", new string[]{"0 - Default", "1 - Embedded" , }, "Deployment Model");
            // The last argument is the description, left empty here; NONE in this list is the
            // value the sample string uses.
            base.AddAdvanced("Character Set", new string[]{"ASCII", "BIG_5", "CYRL", "DOS437", "DOS850", "DOS852", "DOS857", "DOS860", "DOS861", "DOS863", "DOS865", "EUCJ_0208", "GB_2312", "ISO8859_1", "ISO8859_13", "ISO8859_2", "ISO8859_3", "ISO8859_4", "ISO8859_5", "ISO8859_6", "ISO8859_7", "ISO8859_8", "ISO8859_9", "KSC_5601", "NEXT", "NONE", "OCTETS", "SJIS_0208", "TIS620", "UNICODE_FSS", "UTF8", "WIN1250", "WIN1251", "WIN1252", "WIN1253", "WIN1254", "WIN1255", "WIN1256", "WIN1257", "WIN1258" , }, "");
            base.AddAdvanced("Role", string.Empty);
            base.AddAdvanced("Dbname", "Database and Alias (alternative to Initial Catalog)");
            base.AddAdvanced("ConnectionLifeTime", "ConnectionLifeTime");
            base.AddAdvanced("Connection Timeout", "Connection Timeout");
            base.AddAdvanced("Dialect", "Dialect");
            base.AddAdvanced("Pooling", "Pooling");
            base.AddAdvanced("Wire Crypt", new string[]{"Disabled", "Enabled", "Required"}, "Enable Wire Crypt");
        }

        public override DialogType DialogType
        {
            // Always Simple for Firebird, whichever options are filled in.
            get { return DialogType.Simple; }
        }
    }
}
