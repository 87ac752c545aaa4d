/*
 * Moves ten table, column and key options between an IOptionsView and the settings store, all
 * under the section "Options". Load reads the whole section into a dictionary once and then fills
 * each view property. A key that is missing gets a fixed default, and so does an enum whose text
 * no longer parses. Save writes each view property back under the same key as its ToString text.
 * The key strings in Load and Save must stay identical, because a key renamed on one side only
 * would make Load show the default every time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using Tortalia.EasyDatabaseCreatorLogic.Views;

namespace Tortalia.EasyDatabaseCreatorLogic.Presenters
{
    /// <summary>
    /// Loads the options into the view and saves them from it, in the settings section "Options"
    /// </summary>
    public class OptionsPresenter
    {
        /// <summary>
        /// Every key that Load reads and Save writes lives under this one section name.
        /// </summary>
        private const string SECTION = "Options";

        private readonly IOptionsView _view;
        private readonly SettingsLogic _settingsLogic;

        public OptionsPresenter(IOptionsView view)
        {
            _view = view;
            // The view comes from the caller, but the settings store is always obtained from
            // DatabaseCreatorPresenter.CreateSettingsLogic.
            _settingsLogic = DatabaseCreatorPresenter.CreateSettingsLogic();
        }

        /// <summary>
        /// Shows the saved options; an option never saved shows its default
        /// </summary>
        public void Load()
        {
            Dictionary<string, string> settings = _settingsLogic.GetSettingsForSection(SECTION);

            // A missing boolean key feeds the text "true" through the same ConvertUtil.cBool
            // conversion that a saved value goes through.
            _view.PluralTableNames = ConvertUtil.cBool(Get(settings, "PluralTableNames", "true"));
            // Enum options pass null as the raw default so that ToEnum falls back to the typed
            // default. For example, with no saved TableNamingConvention the view shows
            // NamingConvention.PascalCase, and a saved name that no longer parses also gives
            // PascalCase.
            _view.TableNamingConvention = ToEnum(Get(settings, "TableNamingConvention", null), NamingConvention.PascalCase);
            _view.ColumnNamingConvention = ToEnum(Get(settings, "ColumnNamingConvention", null), NamingConvention.PascalCase);
            // This is the only free-text option: a missing key shows "Id", but a saved empty
            // string stays empty.
            _view.PrimaryKeyConvention = Get(settings, "PrimaryKeyConvention", "Id");
            _view.PrimaryKeyType = ToEnum(Get(settings, "PrimaryKeyType", null), PrimaryKeyType.Identity);
            _view.PrimaryKeyDatabaseType = ToEnum(Get(settings, "PrimaryKeyDatabaseType", null), DbType.Int32);
            _view.AutomaticallyCreatePrimaryKey = ConvertUtil.cBool(Get(settings, "AutomaticallyCreatePrimaryKey", "true"));
            _view.AutomaticallyCreateForeignKey = ConvertUtil.cBool(Get(settings, "AutomaticallyCreateForeignKey", "true"));
            _view.DefaultUpdateForeignKeyAction = ToEnum(Get(settings, "DefaultUpdateForeignKeyAction", null), ForeignKeyAction.NoAction);
            _view.DefaultDeleteForeignKeyAction = ToEnum(Get(settings, "DefaultDeleteForeignKeyAction", null), ForeignKeyAction.NoAction);
        }

        /// <summary>
        /// Saves the options the view holds
        /// </summary>
        public void Save()
        {
            _settingsLogic.SaveSetting(SECTION, "PluralTableNames", _view.PluralTableNames.ToString());
            // Enums are stored by member name, which is the form Enum.TryParse in ToEnum reads
            // back.
            _settingsLogic.SaveSetting(SECTION, "TableNamingConvention", _view.TableNamingConvention.ToString());
            _settingsLogic.SaveSetting(SECTION, "ColumnNamingConvention", _view.ColumnNamingConvention.ToString());
            // A null convention is stored as an empty string, which Load later returns as is
            // rather than as "Id".
            _settingsLogic.SaveSetting(SECTION, "PrimaryKeyConvention", _view.PrimaryKeyConvention ?? string.Empty);
            _settingsLogic.SaveSetting(SECTION, "PrimaryKeyType", _view.PrimaryKeyType.ToString());
            _settingsLogic.SaveSetting(SECTION, "PrimaryKeyDatabaseType", _view.PrimaryKeyDatabaseType.ToString());
            _settingsLogic.SaveSetting(SECTION, "AutomaticallyCreatePrimaryKey", _view.AutomaticallyCreatePrimaryKey.ToString());
            _settingsLogic.SaveSetting(SECTION, "AutomaticallyCreateForeignKey", _view.AutomaticallyCreateForeignKey.ToString());
            _settingsLogic.SaveSetting(SECTION, "DefaultUpdateForeignKeyAction", _view.DefaultUpdateForeignKeyAction.ToString());
            _settingsLogic.SaveSetting(SECTION, "DefaultDeleteForeignKeyAction", _view.DefaultDeleteForeignKeyAction.ToString());
        }

        /// <summary>
        /// Returns the stored text when the key exists, even if that text is empty; only an absent
        /// key yields defaultValue.
        /// </summary>
        private static string Get(Dictionary<string, string> settings, string key, string defaultValue)
        {
            string value;
            return settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Parses an enum member name and returns defaultValue for null or for text that
        /// Enum.TryParse rejects. This TryParse overload is case-sensitive, so "pascalcase" would
        /// give the default.
        /// </summary>
        private static T ToEnum<T>(string name, T defaultValue) where T : struct
        {
            T value;
            return name != null && Enum.TryParse(name, out value) ? value : defaultValue;
        }
    }
}
