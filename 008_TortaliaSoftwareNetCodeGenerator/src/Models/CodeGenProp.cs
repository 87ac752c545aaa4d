/*
 * Model of one entity property: name, data type, length, nullability and UI control type, plus
 * back references to its project and entity. Most members are derived on each read: names in
 * different conventions, control names, and radio-button name/value pairs. These are excluded from
 * XML and JSON, so only Name, AllowNull, DataType, Length and ControlType are stored.
 * DataTypeString and ControlTypeString expose the enums as text for callers that work with
 * strings.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using TortaliaSoftware.Common;
using Newtonsoft.Json;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

public class CodeGenProp
{
    [XmlIgnore]
    [JsonIgnore]
    public CodeGenProject Project { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public CodeGenEntity Entity { get; set; }

    public bool AllowNull { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsPrimaryKey
    {
        get
        {
            // Without an entity the entity-name patterns cannot be built, so a detached property
            // is never a key.
            if (Entity == null)
            {
                return false;
            }

            var propName = NamingConventionLogic.GetName(Name, NamingConvention.CamelCaseSingular).ToLower();
            var entityName = NamingConventionLogic.GetName(Entity.Name, NamingConvention.CamelCaseSingular).ToLower();

            // A key is a property named "id", or the entity name followed by "id" or "guid"; these
            // forms are compared after singular camel-case conversion and lowercasing. The snake
            // forms "entity_id" and "entity_guid" are compared on plain lowercase names.
            return propName == "id" || propName == $"{entityName}id" || propName == $"{entityName}guid" ||
                   NameLower == $"{Entity.NameLower}_id" || NameLower == $"{Entity.NameLower}_guid";
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public bool IsInputControl => ControlType.HasValue && ControlType is not (Models.ControlType.Button or Models.ControlType.Form or Models.ControlType.GroupBox or Models.ControlType.Label);

    [XmlIgnore]
    [JsonIgnore]
    public string RadioName
    {
        get
        {
            // A multi-word description is split at its last word. The leading words become the
            // group name here, and the last word becomes RadioValue, so properties whose
            // descriptions share leading words get the same group. Single-word names fall back to
            // ControlName for both.
            var description = Description;

            if (description.Contains(" "))
            {
                var last = StringUtil.GetLastWord(description, " ");
                var first = StringUtil.Left(description, description.Length - last.Length);
                return NamingConventionLogic.GetName(first, NamingConvention.CamelCaseSingular);
            }

            return ControlName;
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string RadioValue
    {
        get
        {
            var description = Description;

            if (description.Contains(" "))
            {
                var last = StringUtil.GetLastWord(description, " ");
                return NamingConventionLogic.GetName(last, NamingConvention.CamelCaseSingular);
            }

            return ControlName;
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string ColumnName => Project?.Settings != null ? NamingConventionLogic.GetName(Name, Project.Settings.ColumnNamingConvention) : Name;

    [XmlIgnore]
    [JsonIgnore]
    public string ControlName
    {
        get
        {
            // If the project, its settings or the control type is missing, plain camel case is
            // used. The prefix and suffix tables are consulted only when all three are present.
            if (Project == null || Project.Settings == null || ControlType == null)
            {
                return NameCamelCase;
            }

            switch (Project.Settings.ControlNamingConvention)
            {
                case ControlNameOption.AddPrefix:
                    // Settings loaded from a file may lack an entry for this control type, and the
                    // dictionary indexer then throws.
                    return Project.Settings.Prefixes[ControlType.Value] + NamePascalCase;
                case ControlNameOption.AddSuffix:
                    return NameCamelCase + Project.Settings.Suffixes[ControlType.Value];
                default:
                    return NameCamelCase;
            }
        }
    }

    public string Name { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public string NameLower => Name.ToLower();

    [XmlIgnore]
    [JsonIgnore]
    public string NameCamelCase => NamingConventionLogic.GetName(Name, NamingConvention.CamelCase);

    [XmlIgnore]
    [JsonIgnore]
    public string NameCamelCaseSingular => NamingConventionLogic.GetName(Name, NamingConvention.CamelCaseSingular);

    [XmlIgnore]
    [JsonIgnore]
    public string NameCamelCasePlural => NamingConventionLogic.GetName(Name, NamingConvention.CamelCasePlural);

    [XmlIgnore]
    [JsonIgnore]
    public string NamePascalCase => NamingConventionLogic.GetName(Name, NamingConvention.PascalCase);

    [XmlIgnore]
    [JsonIgnore]
    public string NamePascalCasePlural => NamingConventionLogic.GetName(Name, NamingConvention.PascalCasePlural);

    [XmlIgnore]
    [JsonIgnore]
    public string NamePascalCaseSingular => NamingConventionLogic.GetName(Name, NamingConvention.PascalCaseSingular);

    [XmlIgnore]
    [JsonIgnore]
    public string Description => NamingConventionLogic.GetName(Name, NamingConvention.WithSpaces);

    [XmlIgnore]
    [JsonIgnore]
    public string NameSnake => NamingConventionLogic.GetName(Name, NamingConvention.LowerUnderscore);

    [XmlIgnore]
    [JsonIgnore]
    public string NameScreamingSnake => NamingConventionLogic.GetName(Name, NamingConvention.UpperUnderscore);

    public DataType? DataType { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string DataTypeString
    {
        // The setter ignores null, empty or unparseable text and keeps the current value. Parsing
        // is case-insensitive and, like any Enum.TryParse call, also accepts numeric strings.
        get => DataType == null ? string.Empty : DataType.ToString();
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (Enum.TryParse(value, true, out DataType result))
                {
                    DataType = result;
                }
            }
        }
    }

    public int? Length { get; set; }

    public ControlType? ControlType { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ControlTypeString
    {
        // Follows the same rules as DataTypeString: the getter returns an empty string when unset,
        // and the setter ignores invalid text.
        get => ControlType == null ? string.Empty : ControlType.ToString();
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (Enum.TryParse(value, true, out ControlType result))
                {
                    ControlType = result;
                }
            }
        }
    }
}
