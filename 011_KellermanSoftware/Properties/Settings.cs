/*
 * Stores the program's user-scoped settings in one shared instance. Each property reads and writes
 * its value through the base class indexer, keyed by the property's own name. Defaults come from
 * the attribute strings, which the settings system converts to each property's type the first time
 * the value is read. ApplicationSettingsBase keeps changes in memory until Save is called on the
 * instance.
 */
using System.Configuration;
using KellermanSoftware.NUnitTestGenerator_Library;

namespace KellermanSoftware.NUnitTestGenerator.Properties
{
    /// <summary>
    /// The program's user settings (window placement, generation options, template and output folders, naming)
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that calls from several threads are serialised; it is
        /// built once, when the class is first used.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every caller gets the same instance, so a value set in one place is seen everywhere.
        /// </summary>
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MainWindowPlacement
        {
            // The indexer key must match the property name exactly, because the base class finds
            // the setting by that name; if the property is renamed and the string is not, the
            // lookup throws.
            get { return (string)this["MainWindowPlacement"]; }
            set { this["MainWindowPlacement"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GenerateTestProject
        {
            // The cast unboxes the stored value, which the settings system has already converted
            // from the default string "False".
            get { return (bool)this["GenerateTestProject"]; }
            set { this["GenerateTestProject"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GenerateTestsForInternalMethods
        {
            get { return (bool)this["GenerateTestsForInternalMethods"]; }
            set { this["GenerateTestsForInternalMethods"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GenerateTestsForProtectedMethods
        {
            get { return (bool)this["GenerateTestsForProtectedMethods"]; }
            set { this["GenerateTestsForProtectedMethods"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool GenerateTestsForPrivateMethods
        {
            get { return (bool)this["GenerateTestsForPrivateMethods"]; }
            set { this["GenerateTestsForPrivateMethods"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string OutputPath
        {
            get { return (string)this["OutputPath"]; }
            set { this["OutputPath"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TemplateDirectory
        {
            get { return (string)this["TemplateDirectory"]; }
            set { this["TemplateDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("NUnit.cs")]
        public string SelectedTemplate
        {
            get { return (string)this["SelectedTemplate"]; }
            set { this["SelectedTemplate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OverwriteFiles
        {
            get { return (bool)this["OverwriteFiles"]; }
            set { this["OverwriteFiles"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FilePrefix
        {
            get { return (string)this["FilePrefix"]; }
            set { this["FilePrefix"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Test")]
        public string FileSuffix
        {
            get { return (string)this["FileSuffix"]; }
            set { this["FileSuffix"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("_")]
        public string ClassVariablePrefix
        {
            get { return (string)this["ClassVariablePrefix"]; }
            set { this["ClassVariablePrefix"] = value; }
        }

        /// <summary>
        /// The default string is converted to the Casing member of that name, so it must stay a
        /// valid member name or the default cannot be read.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Camel")]
        public Casing ClassVariableCasing
        {
            // The stored value must be a Casing for this unboxing cast to succeed.
            get { return (Casing)this["ClassVariableCasing"]; }
            set { this["ClassVariableCasing"] = value; }
        }
    }
}
