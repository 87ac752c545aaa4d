/*
 * Naming settings for a project: table, column, file and control naming conventions, a schema
 * owner, and the per-control-type prefix and suffix tables used by ControlName and GetControlName.
 * The constructor fills both tables and sets the defaults: prefixed control names, PascalCase file
 * names, plural PascalCase table names, singular PascalCase column names and an empty schema
 * owner.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

public class Settings
{
    public NamingConvention TableNamingConvention { get; set; }

    public NamingConvention ColumnNamingConvention { get; set; }

    public string SchemaOwner { get; set; }

    public FileNameOption FileNamingConvention { get; set; }

    public ControlNameOption ControlNamingConvention { get; set; }

    public Dictionary<ControlType, string> Prefixes { get; set; }

    public Dictionary<ControlType, string> Suffixes { get; set; }

    public Settings()
    {
        BuildDefaultPrefixes();
        BuildDefaultSuffixes();

        ControlNamingConvention = ControlNameOption.AddPrefix;
        FileNamingConvention = FileNameOption.PascalCase;
        TableNamingConvention = NamingConvention.PascalCasePlural;
        ColumnNamingConvention = NamingConvention.PascalCaseSingular;
        SchemaOwner = string.Empty;
    }

    /// <summary>
    /// Covers sixteen control types. Most input kinds share "txt", so different control types can
    /// give the same control name for the same property name. A control type not added here throws
    /// on lookup.
    /// </summary>
    private void BuildDefaultPrefixes()
    {
        // Dictionary.Add throws on a duplicate key, so each control type may appear only once.
        Prefixes = new Dictionary<ControlType, string>();

        Prefixes.Add(ControlType.CheckBox, "chk");
        Prefixes.Add(ControlType.CurrencyInput, "txt");
        Prefixes.Add(ControlType.DateInput, "txt");
        Prefixes.Add(ControlType.DropDown, "ddl");
        Prefixes.Add(ControlType.EmailInput, "txt");
        Prefixes.Add(ControlType.GroupBox, "grp");
        Prefixes.Add(ControlType.IntegerInput, "txt");
        Prefixes.Add(ControlType.PhoneInput, "txt");
        Prefixes.Add(ControlType.PostalCodeInput, "txt");
        Prefixes.Add(ControlType.RadioButton, "rdo");
        Prefixes.Add(ControlType.TextAreaInput, "txt");
        Prefixes.Add(ControlType.TextInput, "txt");
        Prefixes.Add(ControlType.UrlInput, "txt");
        Prefixes.Add(ControlType.Label, "lbl");
        Prefixes.Add(ControlType.Form, "frm");
        Prefixes.Add(ControlType.Button, "btn");
    }

    /// <summary>
    /// Lists the same sixteen types as the prefixes. The two tables should stay in step, because
    /// switching ControlNamingConvention to AddSuffix looks up the same control types here.
    /// </summary>
    private void BuildDefaultSuffixes()
    {
        Suffixes = new Dictionary<ControlType, string>();

        Suffixes.Add(ControlType.CheckBox, "CheckBox");
        Suffixes.Add(ControlType.CurrencyInput, "Input");
        Suffixes.Add(ControlType.DateInput, "Input");
        Suffixes.Add(ControlType.DropDown, "DropDown");
        Suffixes.Add(ControlType.EmailInput, "TextBox");
        Suffixes.Add(ControlType.GroupBox, "GroupBox");
        Suffixes.Add(ControlType.IntegerInput, "Input");
        Suffixes.Add(ControlType.PhoneInput, "TextBox");
        Suffixes.Add(ControlType.PostalCodeInput, "TextBox");
        Suffixes.Add(ControlType.RadioButton, "Radio");
        Suffixes.Add(ControlType.TextAreaInput, "TextBox");
        Suffixes.Add(ControlType.TextInput, "TextBox");
        Suffixes.Add(ControlType.UrlInput, "TextBox");
        Suffixes.Add(ControlType.Label, "Label");
        Suffixes.Add(ControlType.Form, "Form");
        Suffixes.Add(ControlType.Button, "Button");
    }
}
