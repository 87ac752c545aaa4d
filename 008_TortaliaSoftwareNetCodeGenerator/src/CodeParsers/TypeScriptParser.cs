/*
 * Detects TypeScript classes or interfaces and parses them into a project that holds a single
 * entity. CanParse accepts text with an exported class, or with an interface plus at least one
 * property line. ParseSourceCode names the entity, attaches it to the project and fills its
 * properties through the base regex helper. It then runs EnhanceProperties over the whole project.
 */
using System.Text.RegularExpressions;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers;

public class TypeScriptParser : BaseCodeParser
{
    private readonly EnhancePropertiesLogic _enhancePropertiesLogic = new();

    private readonly Regex _classRegex =
        new(@"^\s*export\s+class\s+(?<ClassName>[A-Za-z0-9_]+)", RegexOptions.Multiline | RegexOptions.Compiled);

    private readonly Regex _interfaceRegex =
        new(@"^\s*(export\s+)?interface\s+(?<InterfaceName>[A-Za-z0-9_]+)", RegexOptions.Multiline | RegexOptions.Compiled);

    /// <summary>
    /// Matches lines such as "public age: number;" or "age: number;". Optional markers ("age?:
    /// number;"), union types and generic types do not match, because the type must be one
    /// identifier followed directly by the semicolon.
    /// </summary>
    private readonly Regex _propRegex =
        new(@"^\s*(public)*\s*(?<Name>[A-Za-z0-9_]+)\s*:\s*(?<Type>[A-Za-z0-9_]+);", RegexOptions.Multiline | RegexOptions.Compiled);

    public override string Extension => ".ts";

    public override string ParserName => "TypeScript";

    public TypeScriptParser(IFillFromCodeView view) : base(view)
    {
    }

    public override bool CanParse()
    {
        return _classRegex.IsMatch(View.Code) || (_interfaceRegex.IsMatch(View.Code) && _propRegex.IsMatch(View.Code));
    }

    public override CodeGenProject ParseSourceCode()
    {
        var project = new CodeGenProject();
        var entity = BuildCodeGenEntity();
        project.Entities.Add(entity);
        ParsePropWithRegex(entity, _propRegex);
        _enhancePropertiesLogic.EnhanceProperties(project);

        return project;
    }

    private CodeGenEntity BuildCodeGenEntity()
    {
        var classMatch = _classRegex.Match(View.Code);
        var interfaceMatch = _interfaceRegex.Match(View.Code);

        var entity = new CodeGenEntity();

        // A root entity name set on the view overrides any name found in the code. Otherwise a
        // class name takes precedence over an interface name.
        if (!string.IsNullOrEmpty(View.RootEntity))
        {
            entity.Name = View.RootEntity;
        }
        else if (classMatch.Success)
        {
            entity.Name = classMatch.Groups["ClassName"].ToString();
        }
        else
        {
            entity.Name = interfaceMatch.Groups["InterfaceName"].ToString();
        }

        return entity;
    }
}
