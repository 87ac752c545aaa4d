/*
 * Infers entities and typed properties from JSON text by scanning it with one regex for "name":
 * value pairs, without building a parse tree. For each pair, AddClass decides which object it
 * belongs to, using _currentName and the _classNames stack. AddProp then guesses a type from the
 * raw value text. Nested objects become separate entities named after their property, and this
 * naming state lives in instance fields that each parse resets.
 */
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers
{
    public class JsonParser : BaseCodeParser
    {
        public JsonParser(IFillFromCodeView view) :
            base(view)
        {
        }

        public override string Extension => ".json";

        public override string ParserName => "JSON";

        /// <summary>
        /// The value stops at a comma, brace or ']', so "name": "Bob", yields "Bob" with its
        /// quotes, and [1,2] yields only [1. The group needs one character other than '{', so an
        /// opening brace is captured only after whitespace, as in "address": {, which trims to "{".
        /// </summary>
        private readonly Regex _regex = new Regex(@"""(?<Property>[^""]+)""\s*:\s*(?<PropertyValue>[^,{}\]]+{*)", RegexOptions.Multiline | RegexOptions.Compiled);
        private readonly EnhancePropertiesLogic _enhancePropertiesLogic = new EnhancePropertiesLogic();

        /// <summary>
        /// Name of the entity that receives the next property. _classNames holds the enclosing
        /// names to go back to when a nested object ends.
        /// </summary>
        private string _currentName;
        private readonly System.Collections.Generic.Stack<string> _classNames = new System.Collections.Generic.Stack<string>();


        public override bool CanParse()
        {
            var code = View.Code.Trim();
            return (code.StartsWith("[") && code.EndsWith("]")) || (code.StartsWith("{") && code.EndsWith("}"));
        }

        public override CodeGenProject ParseSourceCode()
        {
            CodeGenProject project = new CodeGenProject();

            var matches = _regex.Matches(View.Code);

            if (!string.IsNullOrEmpty(View.RootEntity))
            {
                _currentName = View.RootEntity;
            }
            else
            {
                _currentName = "Unknown";
            }
            
            _classNames.Clear();

            for (int i = 0; i < matches.Count; i++)
            {
                Match match = matches[i];
                if (match.Groups["Property"].Success && match.Groups["PropertyValue"].Success)
                {
                    string name = matches[i].Groups["Property"].Value;
                    string value = matches[i].Groups["PropertyValue"].Value.Trim();

                    EntityParm parm = new EntityParm();
                    parm.Code = View.Code;
                    parm.Name = name;
                    parm.Project = project;
                    parm.Value = value;
                    parm.Match = match;

                    var entity = AddClass(parm);

                    // A "{" value only opens a nested object: AddClass creates or selects that
                    // entity, but no property is added for it.
                    if (value != "{")
                    {
                        AddProp(entity, name, value);
                    }

                }
            }

            _enhancePropertiesLogic.EnhanceProperties(project);
            return project;
        }

        private class EntityParm
        {
            public CodeGenProject Project { get; set; }

            public string Code { get; set; }

            public string Name { get; set; }

            public string Value { get; set; }

            public Match Match { get; set; }
        }

        private void AddProp(CodeGenEntity entity, string name, string value)
        {
            // Only the first occurrence of a name sets its type. Later pairs with that name in the
            // same entity are ignored, for example the same keys repeated across objects in an
            // array.
            if (entity.Properties.Any(o => o.Name == name))
            {
                return;
            }
            if (TypeUtil.IsBoolean(value))
            {
                entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Boolean });
            }
            else if (TypeUtil.IsInt32(value))
            {
                entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Int32 });
            }
            else if (TypeUtil.IsInt64(value))
            {
                entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Int64 });
            }
            else if (TypeUtil.IsUInt64(value))
            {
                entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.UInt64 });
            }
            else if (TypeUtil.IsDate(value))
            {
                entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.DateTime });
            }
            else if (TypeUtil.IsDecimal(value))
            {
                entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Decimal });
            }
            else if (TypeUtil.IsSingle(value))
            {
                entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Single });
            }
            else if (TypeUtil.IsDouble(value))
            {
                entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Double });
            }
            //null is a string in JSON
            else if (value == "null")
            {
                entity.Properties.Add(new CodeGenProp() { Name = name });
            }
            else
            {
                // Quoted values are unwrapped before the string checks. For example, ["a" from
                // ["a","b"] becomes ["a, which still contains a quote and is made a String
                // drop-down, while [1 becomes an Int32 drop-down.
                value = value.TrimStart('"');
                value = value.TrimEnd('"');

                if (TypeUtil.IsDate(value))
                {
                    entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.DateTime });
                }
                else if (TypeUtil.IsBase64String(value))
                {
                    entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Binary });
                }
                else if (value.StartsWith("[") && value.Contains("\""))
                {
                    entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.String,ControlType = ControlType.DropDown});
                }
                else if (value.StartsWith("["))
                {
                    entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Int32, ControlType = ControlType.DropDown });
                }
                else if (value.StartsWith("\\u") || value.Length == 1)
                {
                    entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.Char });
                }
                else
                {
                    entity.Properties.Add(new CodeGenProp() { Name = name, DataType = DataType.String });
                }
            }

        }

        private CodeGenEntity AddClass(EntityParm parm)
        {
            bool closesObject = false;
            // An opening brace saves the current name and makes the property name the target for
            // the pairs that follow.
            if (parm.Value == "{")
            {
                _classNames.Push(_currentName);
                _currentName = parm.Name;
            }
            else if (_classNames.Count > 0)
            {
                int nameStart = parm.Match.Index + parm.Match.Value.Length;

                for (int i = nameStart; i < parm.Code.Length; i++)
                {
                    if (parm.Code[i] == '}')
                    {
                        closesObject = true;
                        break;
                    }
                    if (parm.Code[i] == '"')
                    {
                        break;
                    }
                }
            }

            // Entities are looked up by name, so nested objects with the same property name, or
            // one named like the root, share a single entity.
            if (parm.Project.Entities.All(o => o.Name != _currentName))
            {
                parm.Project.Entities.Add(new CodeGenEntity() { Name = _currentName });
            }

            var entity = parm.Project.Entities.First(o => o.Name == _currentName);
            // The pop comes after the lookup so the closing pair still goes to the nested entity.
            // In {"a": {"b": 1}, "c": 2}, b goes to entity a and c goes back to the root entity.
            if (closesObject)
            {
                _currentName = _classNames.Pop();
            }

            return entity;
        }
    }
}
