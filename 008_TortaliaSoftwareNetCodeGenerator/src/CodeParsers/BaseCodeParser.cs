/*
 * Abstract base for parsers that turn the source text held by a view into a code-generation
 * project. Subclasses supply the extension, the parser name, a detection test and the parse
 * routine. The shared helper runs a regex over the view's code and adds one property per match.
 * Data type and nullability come from a type map fetched from ParserFactory in the constructor.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers;

public abstract class BaseCodeParser
{
    public abstract string Extension { get; }

    public abstract string ParserName { get; }

    public abstract bool CanParse();

    public abstract CodeGenProject ParseSourceCode();

    public IFillFromCodeView View { get; private set; }

    private readonly Dictionary<string, CodeGenProp> _map;

    protected BaseCodeParser(IFillFromCodeView view)
    {
        View = view;
        _map = ParserFactory.GetMap();
    }

    /// <summary>
    /// The regex must define named groups "Type" and "Name". Properties are appended in match
    /// order.
    /// </summary>
    protected void ParsePropWithRegex(CodeGenEntity entity, Regex regex)
    {
        var matches = regex.Matches(View.Code);

        for (var i = 0; i < matches.Count; i++)
        {
            var prop = new CodeGenProp();

            // A type missing from the map still adds a property, but only its Name is set, so
            // DataType stays null and AllowNull stays false.
            if (_map.ContainsKey(matches[i].Groups["Type"].Value))
            {
                var mapValue = _map[matches[i].Groups["Type"].Value];
                prop.Name = matches[i].Groups["Name"].Value;
                prop.DataType = mapValue.DataType;
                prop.AllowNull = mapValue.AllowNull;
            }
            else
            {
                prop.Name = matches[i].Groups["Name"].Value;
            }

            entity.Properties.Add(prop);
        }
    }
}
