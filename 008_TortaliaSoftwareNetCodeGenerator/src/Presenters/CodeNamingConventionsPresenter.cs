/*
 * Lets a settings screen edit the naming rules for generated files and controls. Load reads the
 * global settings and copies the two naming options, as enum names, onto the view, along with a
 * prefix and a suffix for each of sixteen control types. Save loads the settings again, writes the
 * view's values back over them and saves them. Settings this screen does not show keep their
 * stored values, because each save starts from a fresh load.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Presenters
{
    /// <summary>
    /// Holds no state except the view, so Load and Save can be called in any order and as often as
    /// needed.
    /// </summary>
    public class CodeNamingConventionsPresenter
    {
        public CodeNamingConventionsPresenter(ICodeNamingConventionsView view)
        {
            // The view is both the source and the target of every value, so it must be set before
            // Load or Save runs.
            View = view;
        }

        public ICodeNamingConventionsView View { get; set; }

        public void Load()
        {
            var settings = GlobalSettingsLogic.LoadSettings();
            // ToString gives the enum member name, such as the name of the current FileNameOption,
            // which Save later parses back.
            View.FileNamingConvention = settings.FileNamingConvention.ToString();
            View.ControlNamingConvention = settings.ControlNamingConvention.ToString();

            // Prefixes and suffixes come from two separate maps keyed by ControlType, filled one
            // after the other from the same settings instance.
            LoadPrefixes(settings);
            LoadSuffixes(settings);
        }

        /// <summary>
        /// Copies one suffix per control type from the settings onto the view, covering the same
        /// sixteen types that SetSuffixes writes back.
        /// </summary>
        private void LoadSuffixes(Settings settings)
        {
            View.CheckBoxSuffix = settings.Suffixes[ControlType.CheckBox];
            View.CurrencyInputSuffix = settings.Suffixes[ControlType.CurrencyInput];
            View.DateInputSuffix = settings.Suffixes[ControlType.DateInput];
            View.DropDownSuffix = settings.Suffixes[ControlType.DropDown];
            View.EmailInputSuffix = settings.Suffixes[ControlType.EmailInput];
            View.FormSuffix = settings.Suffixes[ControlType.Form];
            View.GroupBoxSuffix = settings.Suffixes[ControlType.GroupBox];
            View.IntegerInputSuffix = settings.Suffixes[ControlType.IntegerInput];
            View.LabelSuffix = settings.Suffixes[ControlType.Label];
            View.PhoneInputSuffix = settings.Suffixes[ControlType.PhoneInput];
            // The view property is PostalCodeSuffix, while the key is ControlType.PostalCodeInput,
            // so the names do not line up one to one.
            View.PostalCodeSuffix = settings.Suffixes[ControlType.PostalCodeInput];
            View.RadioButtonSuffix = settings.Suffixes[ControlType.RadioButton];
            // TextAreaSuffix matches the ControlType.TextAreaInput key in the same way.
            View.TextAreaSuffix = settings.Suffixes[ControlType.TextAreaInput];
            View.TextInputSuffix = settings.Suffixes[ControlType.TextInput];
            View.UrlInputSuffix = settings.Suffixes[ControlType.UrlInput];
            View.ButtonSuffix = settings.Suffixes[ControlType.Button];
        }

        /// <summary>
        /// Mirrors LoadSuffixes for the prefix map, using the same control types in the same order.
        /// </summary>
        private void LoadPrefixes(Settings settings)
        {
            View.CheckBoxPrefix = settings.Prefixes[ControlType.CheckBox];
            View.CurrencyInputPrefix = settings.Prefixes[ControlType.CurrencyInput];
            View.DateInputPrefix = settings.Prefixes[ControlType.DateInput];
            View.DropDownPrefix = settings.Prefixes[ControlType.DropDown];
            View.EmailInputPrefix = settings.Prefixes[ControlType.EmailInput];
            View.FormPrefix = settings.Prefixes[ControlType.Form];
            View.GroupBoxPrefix = settings.Prefixes[ControlType.GroupBox];
            View.IntegerInputPrefix = settings.Prefixes[ControlType.IntegerInput];
            View.LabelPrefix = settings.Prefixes[ControlType.Label];
            View.PhoneInputPrefix = settings.Prefixes[ControlType.PhoneInput];
            View.PostalCodePrefix = settings.Prefixes[ControlType.PostalCodeInput];
            View.RadioButtonPrefix = settings.Prefixes[ControlType.RadioButton];
            View.TextAreaPrefix = settings.Prefixes[ControlType.TextAreaInput];
            View.TextInputPrefix = settings.Prefixes[ControlType.TextInput];
            View.UrlInputPrefix = settings.Prefixes[ControlType.UrlInput];
            View.ButtonPrefix = settings.Prefixes[ControlType.Button];
        }

        /// <summary>
        /// Reloads the settings instead of reusing the instance from Load, so values saved
        /// elsewhere in the meantime are kept where this screen does not change them.
        /// </summary>
        public void Save()
        {
            var settings = GlobalSettingsLogic.LoadSettings();
            // Enum.Parse needs the view to hold an exact member name, as written by Load. A string
            // that is not a member name makes it throw ArgumentException, and nothing is saved.
            settings.FileNamingConvention = (FileNameOption)System.Enum.Parse(typeof(FileNameOption), View.FileNamingConvention);
            settings.ControlNamingConvention = (ControlNameOption)System.Enum.Parse(typeof(ControlNameOption), View.ControlNamingConvention);
            // All map entries are replaced with whatever the view holds, including empty strings,
            // before the single save call.
            SetPrefixes(settings);
            SetSuffixes(settings);
            // Saving happens only after every field has been copied, so a parse failure above
            // leaves the stored settings untouched.
            GlobalSettingsLogic.SaveSettings(settings);
        }

        /// <summary>
        /// Writes the view's suffix for each of the sixteen control types into the suffix map,
        /// replacing the existing entry.
        /// </summary>
        private void SetSuffixes(Settings settings)
        {
            settings.Suffixes[ControlType.CheckBox] = View.CheckBoxSuffix;
            settings.Suffixes[ControlType.CurrencyInput] = View.CurrencyInputSuffix;
            settings.Suffixes[ControlType.DateInput] = View.DateInputSuffix;
            settings.Suffixes[ControlType.DropDown] = View.DropDownSuffix;
            settings.Suffixes[ControlType.EmailInput] = View.EmailInputSuffix;
            settings.Suffixes[ControlType.Form] = View.FormSuffix;
            settings.Suffixes[ControlType.GroupBox] = View.GroupBoxSuffix;
            settings.Suffixes[ControlType.IntegerInput] = View.IntegerInputSuffix;
            settings.Suffixes[ControlType.Label] = View.LabelSuffix;
            settings.Suffixes[ControlType.PhoneInput] = View.PhoneInputSuffix;
            settings.Suffixes[ControlType.PostalCodeInput] = View.PostalCodeSuffix;
            settings.Suffixes[ControlType.RadioButton] = View.RadioButtonSuffix;
            settings.Suffixes[ControlType.TextAreaInput] = View.TextAreaSuffix;
            settings.Suffixes[ControlType.TextInput] = View.TextInputSuffix;
            settings.Suffixes[ControlType.UrlInput] = View.UrlInputSuffix;
            settings.Suffixes[ControlType.Button] = View.ButtonSuffix;
        }

        /// <summary>
        /// Writes the view's prefix for each control type into the prefix map, matching SetSuffixes
        /// key for key.
        /// </summary>
        private void SetPrefixes(Settings settings)
        {
            settings.Prefixes[ControlType.CheckBox] = View.CheckBoxPrefix;
            settings.Prefixes[ControlType.CurrencyInput] = View.CurrencyInputPrefix;
            settings.Prefixes[ControlType.DateInput] = View.DateInputPrefix;
            settings.Prefixes[ControlType.DropDown] = View.DropDownPrefix;
            settings.Prefixes[ControlType.EmailInput] = View.EmailInputPrefix;
            settings.Prefixes[ControlType.Form] = View.FormPrefix;
            settings.Prefixes[ControlType.GroupBox] = View.GroupBoxPrefix;
            settings.Prefixes[ControlType.IntegerInput] = View.IntegerInputPrefix;
            settings.Prefixes[ControlType.Label] = View.LabelPrefix;
            settings.Prefixes[ControlType.PhoneInput] = View.PhoneInputPrefix;
            settings.Prefixes[ControlType.PostalCodeInput] = View.PostalCodePrefix;
            settings.Prefixes[ControlType.RadioButton] = View.RadioButtonPrefix;
            settings.Prefixes[ControlType.TextAreaInput] = View.TextAreaPrefix;
            settings.Prefixes[ControlType.TextInput] = View.TextInputPrefix;
            settings.Prefixes[ControlType.UrlInput] = View.UrlInputPrefix;
            settings.Prefixes[ControlType.Button] = View.ButtonPrefix;
        }
    }
}
