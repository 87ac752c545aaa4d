/*
 * Recognises C# source in the view by a class or interface declaration and turns it into a project
 * holding one entity. ParseSourceCode names that entity, then gives ParsePropWithRegex a field
 * pattern and a property pattern: the access-modified pair when a class is declared, the bare
 * interface pair otherwise. The filled project goes through EnhancePropertiesLogic before it is
 * returned.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;
using System.Text.RegularExpressions;

namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers
{
    public class CSharpParser : BaseCodeParser
    {
        public CSharpParser(IFillFromCodeView view) :
            base(view)
        {
        }

        public override string Extension => ".cs";

        public override string ParserName => "C#";

        private readonly EnhancePropertiesLogic _enhancePropertiesLogic = new EnhancePropertiesLogic();

        /// <summary>
        /// Matches a declaration such as "public sealed class Order : Base" and captures Order. The
        /// [^\s]* lets a generic suffix like "&lt;T&gt;" follow the name directly, and whitespace
        /// must come before the ':' or '{'.
        /// </summary>
        private readonly Regex _classRegex = new Regex(@"^\s*(public|internal|protected)*\s*(internal\s+)*((abstract|sealed|static|partial)\s+)*class\s+(?<ClassName>[A-Za-z0-9_]+)[^\s]*\s+[\:\{]", RegexOptions.Multiline | RegexOptions.Compiled);

        private readonly Regex _interfaceRegex = new Regex(@"^\s*(public|internal)*\s*interface\s+(?<InterfaceName>[A-Za-z0-9_]+)[^\s]*\s+{", RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Type and name must each be a single token followed by '{' and then "get", so "public int
        /// Id { get; set; }" gives Type int and Name Id.
        /// </summary>
        private readonly Regex _propRegex = new Regex(@"^\s*(public|internal|protected)\s+(internal\s+)*(?<Type>[^\s]+)\s+(?<Name>[^\s]+)\s+{\s+get", RegexOptions.Multiline | RegexOptions.Compiled);
        private readonly Regex _fieldRegex = new Regex(@"^\s*(public|internal|protected)\s+(internal\s+)*(?<Type>[^\s]+)\s+(?<Name>[^\s]+)\s*[;=]", RegexOptions.Multiline | RegexOptions.Compiled);

        private readonly Regex _interfaceProperty = new Regex(@"^\s*(?<Type>[^\s]+)\s+(?<Name>[^\s]+)\s+{\s+get", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// The lookahead skips using and namespace lines. The name may not contain parentheses and
        /// must be followed by ';', so a method such as "void Save();" is not taken as a member.
        /// </summary>
        private readonly Regex _interfaceField = new Regex(@"^\s*(?!using\s|namespace\s)(?<Type>[^\s]+)\s+(?<Name>[^\s\(\)]+)\s*;", RegexOptions.Multiline | RegexOptions.Compiled);

        public override bool CanParse()
        {
            return (_classRegex.IsMatch(View.Code) || _interfaceRegex.IsMatch(View.Code));
        }

        public override CodeGenProject ParseSourceCode()
        {
            CodeGenProject project = new CodeGenProject();
            var entity = BuildCodeGenEntity();
            project.Entities.Add(entity);

            // When the code matches both patterns, the class wins and the interface patterns are
            // not applied.
            if (_classRegex.IsMatch(View.Code))
            {
                ParsePropWithRegex(entity, _fieldRegex);
                ParsePropWithRegex(entity, _propRegex);
            }
            else
            {
                ParsePropWithRegex(entity, _interfaceField);
                ParsePropWithRegex(entity, _interfaceProperty);
            }
            _enhancePropertiesLogic.EnhanceProperties(project);
            return project;
        }

        private CodeGenEntity BuildCodeGenEntity()
        {
            var classMatch = _classRegex.Match(View.Code);
            var interfaceMatch = _interfaceRegex.Match(View.Code);

            CodeGenEntity entity = new CodeGenEntity();

            // A non-empty RootEntity from the view overrides any parsed name. Otherwise the first
            // class match is used before an interface, which relies on CanParse having matched one
            // of the two.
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
}
