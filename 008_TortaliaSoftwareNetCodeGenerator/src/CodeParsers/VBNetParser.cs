/*
 * Recognises VB.NET class or interface source and turns its Public, Protected or Friend members
 * into one CodeGenEntity inside a new CodeGenProject. CanParse, ParseSourceCode and
 * BuildCodeGenEntity all read View.Code. The same regexes decide both whether the text is accepted
 * and which members are collected. The project passes through EnhancePropertiesLogic before it is
 * returned.
 */
using System.Text.RegularExpressions;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Utility;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers
{
    public class VBNetParser : BaseCodeParser
    {
        private readonly EnhancePropertiesLogic _enhancePropertiesLogic = new EnhancePropertiesLogic();

        /// <summary>
        /// Multiline makes '^' match at each line start, so declarations are found anywhere in the
        /// text. A class needs an explicit Public, Protected or Friend, while the interface pattern
        /// makes the modifier optional.
        /// </summary>
        private readonly Regex _classRegex =
            new Regex(
                @"^\s*(Public|Protected|Friend)\s+(Friend\s+)*Class\s+(?<ClassName>[A-Za-z0-9_]+)",
                RegexOptions.Multiline | RegexOptions.Compiled);

        private readonly Regex _interfaceRegex =
            new Regex(
                @"^\s*(Public|Protected|Friend)*\s*(Friend\s+)*Interface\s+(?<InterfaceName>[A-Za-z0-9_]+)",
                RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// The pattern needs '()' after the name and one whitespace character on each side of 'As'.
        /// For example, 'Public Property Age() As Integer?' captures Name 'Age' and Type
        /// 'Integer?'.
        /// </summary>
        private readonly Regex _propRegex =
            new Regex(
                @"^\s*(Public|Protected|Friend)\s+(Friend\s+)*Property\s+(?<Name>[^\(]+)\(\)\sAs\s(?<Type>[^\s]+)",
                RegexOptions.Multiline | RegexOptions.Compiled);

        private readonly Regex _fieldRegex =
            new Regex(
                @"^\s*(Public|Protected|Friend)\s*(Friend\s+)*\s*(?<Name>[^\s]+)\sAs\s(?<Type>[^\s]+)",
                RegexOptions.Multiline | RegexOptions.Compiled);


        readonly Regex _interfaceProperty =
            new Regex(@"^\s*Property\s+(?<Name>[^\(]+)\(\)\sAs\s(?<Type>[^\s]+)",
                RegexOptions.Multiline | RegexOptions.Compiled);

        public VBNetParser(IFillFromCodeView view) : base(view)
        {
        }

        public override string Extension => ".vb";

        public override string ParserName => "VB.NET";

        public override bool CanParse()
        {
            return _classRegex.IsMatch(View.Code) ||
                   _interfaceRegex.IsMatch(View.Code);
        }

        public override CodeGenProject ParseSourceCode()
        {
            var project = new CodeGenProject();
            var entity = BuildCodeGenEntity();
            project.Entities.Add(entity);

            // A class match takes precedence. Fields are read first, then properties, and
            // interface-style members are read only when no class declaration is present.
            if (_classRegex.IsMatch(View.Code))
            {
                ParsePropWithRegex(entity, _fieldRegex);
                ParsePropWithRegex(entity, _propRegex);
            }
            else
            {
                ParsePropWithRegex(entity, _interfaceProperty);
            }

            _enhancePropertiesLogic.EnhanceProperties(project);
            return project;
        }

        private CodeGenEntity BuildCodeGenEntity()
        {
            Match classRegex = _classRegex.Match(View.Code);
            Match interfaceRegex = _interfaceRegex.Match(View.Code);
            CodeGenEntity entity = new CodeGenEntity();

            // A non-empty RootEntity from the view overrides any declared name. If neither regex
            // matched, the failed group yields an empty string as the name.
            if (!string.IsNullOrEmpty(View.RootEntity))
            {
                entity.Name = View.RootEntity;
            }
            else if (classRegex.Success)
            {
                entity.Name = classRegex.Groups["ClassName"].ToString();
            }
            else
            {
                entity.Name = interfaceRegex.Groups["InterfaceName"].ToString();
            }

            return entity;
        }
    }
}
