/*
 * Moves the table and column naming conventions and the schema owner between the global settings
 * and a view. Save reloads the settings, parses the two enum names back and saves, so other
 * settings keep their values.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Presenters
{
    public class DatabaseNamingConventionsPresenter
    {
        public DatabaseNamingConventionsPresenter(IDatabaseNamingConventionsView view)
        {
            View = view;
        }

        public IDatabaseNamingConventionsView View { get; set; }

        public void Load()
        {
            var settings = GlobalSettingsLogic.LoadSettings();

            // Enum values reach the view as member names so that Save can turn them back with
            // Enum.Parse.
            View.TableNamingConvention = settings.TableNamingConvention.ToString();
            View.ColumnNamingConvention = settings.ColumnNamingConvention.ToString();
            View.SchemaOwner = settings.SchemaOwner;
        }

        public void Save()
        {
            var settings = GlobalSettingsLogic.LoadSettings();

            // Throws ArgumentException if the view text is not a NamingConvention member name, in
            // which case SaveSettings is never reached.
            settings.TableNamingConvention = (NamingConvention)System.Enum.Parse(typeof(NamingConvention), View.TableNamingConvention);
            settings.ColumnNamingConvention = (NamingConvention)System.Enum.Parse(typeof(NamingConvention), View.ColumnNamingConvention);
            settings.SchemaOwner = View.SchemaOwner;
            GlobalSettingsLogic.SaveSettings(settings);
        }
    }
}
