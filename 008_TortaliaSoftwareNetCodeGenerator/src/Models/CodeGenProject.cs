/*
 * Root model of a code-generation run: company and project identity, directories, naming Settings
 * and the list of entities. Projects are saved as indented JSON and loaded back with optional
 * validation. After loading, each entity and property is re-linked to its project and entity,
 * because JSON ignores those references. The two helper methods turn names into control names and
 * file names according to the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Models;

public class CodeGenProject
{
    public string CompanyName { get; set; }

    public string CompanyNamespace { get; set; }

    public string ProjectName { get; set; }

    public string ProjectNamespace { get; set; }

    public string TemplateDirectory { get; set; }

    public string OutputDirectory { get; set; }

    public Settings Settings { get; set; }

    public List<CodeGenEntity> Entities { get; set; }

    /// <summary>
    /// Both members start non-null, so a new project can have entities added and settings read
    /// straight away.
    /// </summary>
    public CodeGenProject()
    {
        Entities = new List<CodeGenEntity>();
        Settings = new Settings();
    }

    /// <summary>
    /// Checks run in this order and stop at the first failure: entities exist, at least one entity
    /// has properties, then the four company and project name fields.
    /// </summary>
    public static void ValidateProject(CodeGenProject project)
    {
        if (project.Entities == null || project.Entities.Count == 0)
        {
            throw new ArgumentException("No entities to generate");
        }

        if (!project.Entities.Any(o => o.Properties.Count > 0))
        {
            throw new ArgumentException("There are no properties to generate");
        }

        if (string.IsNullOrEmpty(project.CompanyName))
        {
            throw new ArgumentNullException("Project Company Name is required");
        }

        if (string.IsNullOrEmpty(project.CompanyNamespace))
        {
            throw new ArgumentNullException("Project Company Namespace is required");
        }

        if (string.IsNullOrEmpty(project.ProjectName))
        {
            throw new ArgumentNullException("Project Name is required");
        }

        if (string.IsNullOrEmpty(project.ProjectNamespace))
        {
            throw new ArgumentNullException("Project Namespace is required");
        }
    }

    public void SaveToFile(string filePath)
    {
        var json = JsonConvert.SerializeObject(this);
        // The serialized text is re-parsed as a JToken so it can be written with indentation.
        var jsonObject = JToken.Parse(json);
        var s = jsonObject.ToString(Formatting.Indented);
        File.WriteAllText(filePath, s);
    }

    public static CodeGenProject LoadFromFile(string filePath, bool validate = true)
    {
        var s = File.ReadAllText(filePath);

        var project = JsonConvert.DeserializeObject<CodeGenProject>(s);

        // Validation runs before the re-linking loop. Passing false allows incomplete projects to
        // be loaded.
        if (validate)
        {
            ValidateProject(project);
        }

        // Project and Entity are ignored by JSON and are null after deserializing. Without this
        // loop, TableName, ColumnName, ControlName and IsPrimaryKey fall back to raw names or
        // false.
        foreach (var codeGenEntity in project.Entities)
        {
            codeGenEntity.Project = project;

            foreach (var p in codeGenEntity.Properties)
            {
                p.Project = project;
                p.Entity = codeGenEntity;
            }
        }

        return project;
    }

    public string GetControlName(ControlType controlType, string name)
    {
        // With the default settings (AddPrefix), a TextInput gets "txt" followed by the PascalCase
        // name. A control type missing from the chosen dictionary throws KeyNotFoundException.
        switch (Settings.ControlNamingConvention)
        {
            case ControlNameOption.AddPrefix:
                return Settings.Prefixes[controlType] + StringUtil.PascalCase(name);
            case ControlNameOption.AddSuffix:
                return StringUtil.CamelCase(name) + Settings.Suffixes[controlType];
            default:
                return StringUtil.CamelCase(name);
        }
    }

    public string GetFileName(string entityName)
    {
        // Any option other than CamelCase and KebabLower, including the default PascalCase,
        // produces a PascalCase name.
        switch (Settings.FileNamingConvention)
        {
            case FileNameOption.CamelCase:
                return NamingConventionLogic.GetName(entityName, NamingConvention.CamelCase);
            case FileNameOption.KebabLower:
                return NamingConventionLogic.GetName(entityName, NamingConvention.KebabLower);
            default:
                return NamingConventionLogic.GetName(entityName, NamingConvention.PascalCase);
        }
    }
}
