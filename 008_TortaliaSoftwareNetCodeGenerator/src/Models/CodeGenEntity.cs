/*
 * Model of one generated entity: a name, its property list and a back reference to the owning
 * project. The name variants are computed through NamingConventionLogic on every read and are
 * skipped by XML and JSON serialization, so only Properties and Name are stored. The Project link
 * must be restored after loading, as CodeGenProject.LoadFromFile does.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

public class CodeGenEntity
{
    public List<CodeGenProp> Properties { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public CodeGenProject Project { get; set; }

    public string Name { get; set; }

    [XmlIgnore]
    [JsonIgnore]
    public string TableName => Project?.Settings != null ? NamingConventionLogic.GetName(Name, Project.Settings.TableNamingConvention) : Name;

    [XmlIgnore]
    [JsonIgnore]
    public CodeGenProp PrimaryKey => Properties?.FirstOrDefault(o => o.IsPrimaryKey);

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
    public string NameLower => Name.ToLower();

    [XmlIgnore]
    [JsonIgnore]
    public string NameKebabLower => NamingConventionLogic.GetName(Name, NamingConvention.KebabLower);

    [XmlIgnore]
    [JsonIgnore]
    public string NameSnake => NamingConventionLogic.GetName(Name, NamingConvention.LowerUnderscore);

    [XmlIgnore]
    [JsonIgnore]
    public string NameScreamingSnake => NamingConventionLogic.GetName(Name, NamingConvention.UpperUnderscore);

    [XmlIgnore]
    [JsonIgnore]
    public string Description => NamingConventionLogic.GetName(Name, NamingConvention.WithSpaces);

    public CodeGenEntity()
    {
        Properties = new List<CodeGenProp>();
    }
}
