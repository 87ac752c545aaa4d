/*
 * Two provider classes set up a connection dialog by filling lists inherited from BaseProvider in
 * their constructors. These lists hold help links, the data properties shown to the user, named
 * advanced options and fixed settings. Each class overrides DialogType so the dialog knows which
 * layout to use.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Windows.Forms;
using KellermanSoftware.ManagedConnectionDialog.Common;

namespace KellermanSoftware.ManagedConnectionDialog.Providers
{		
		public class VistaDbProvider : BaseProvider
		{
				/// <summary>
				/// The base constructor runs with this name before the body, so the list calls
				/// below add to what BaseProvider has set up.
				/// </summary>
				public VistaDbProvider() : base("Sybase Advantage OLEDB Provider")
				{
						HelpList.Add("http://www.vistadb.net/products/editions.htm");
					    HelpList.Add(@"http://documentation.devart.com/zeusdatabaseplus/index.html?about_ole_db_provider.htm");

					    DataProperties.Add(new DataProperty(DataKey.Database, @"The VistaDB database file you want to access"));
						DataProperties.Add(new DataProperty(DataKey.Password, string.Empty));						

					    // This overload takes an array of values plus a separate value, unlike the
					    // two-argument calls below.
					    AddAdvanced("ADT Extensions", new []{@"False",@"true",@"True",@"[ False ]"},"ADT=3");

						// AlwaysAdvanced entries are whole key=value strings rather than
						// name/value pairs.
						AlwaysAdvanced.Add(@"ACE=4096");

						AddAdvanced("ALS Encryption",@"off");
					    AddAdvanced("ALS Encryption ID", @"Isadmin");
						AddAdvanced("Code Page", @"ANSI Latin I");

					    AddAdvanced("Execution Mode", new []{@"ANSI89",@"ANSI92",@"FoxPro"}, @"FoxPro");

						// Uses the description|pattern format of Windows Forms file dialog
						// filters.
						FileFilter = @"VistaDB Databases|*.vdb4";
				}

			/// <summary>
				/// Returns the needed information for the UI setup
				/// </summary>
				public override DialogType DialogType
				{
						get
						{
								return DialogType.Advanced;
						}
				}
		}

    public class WindowsAzureStorageProvider : BaseProvider
		{
				public WindowsAzureStorageProvider()
						: base(@"ADsDSOObject")
				{
						HelpList.Add(@"http://docs-test.csod.com/apex/en_us/admin/connecting_to_the_simba_apache_spark_odbc_driver.htm");

						DataProperties.Add(new DataProperty(DataKey.UserId, @"The alias for the domain to login to"));
						DataProperties.Add(new DataProperty(DataKey.Password, @"The password to login with to the domain"));						

					    OverrideUserPasswordLabels = true;
					    // In a verbatim string the doubled backslash stays as two backslash
					    // characters.
					    AddAdvanced("User ID", new []{@"<SERVER_DOMAIN>\\<USER_DOMAIN>",@"MyDomain\User01" }, string.Empty);
						AddAdvanced("Password", string.Empty);
						AddAdvanced("Server Config", string.Empty);
						AddAdvanced("ProviderName", string.Empty);
						AddAdvanced("Cache Authentication", string.Empty);

						AlwaysAdvanced.Add(@"Security Mechanism=13");
				}

				/// <summary>
				/// Returns the needed information for the UI setup
				/// </summary>
				public override DialogType DialogType
				{
						get
						{
								// Simple layout, unlike the advanced one the first provider
								// returns.
								return DialogType.Simple;
						}
				}
		}
}
