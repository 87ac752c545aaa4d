/*
 * Picks a source-code parser for the view's input and turns the code into a CodeGenProject. The
 * parsers are built once from the view, and every query walks them in list order. The first parser
 * whose CanParse returns true supplies the name, the extension or the parse result, and plain-text
 * fallbacks cover the case where no parser accepts the input.
 */
using System.Collections.Generic;
using TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using TortaliaSoftware.NetCodeGenerator.Logic.Views;

namespace TortaliaSoftware.NetCodeGenerator.Logic.Presenters
{
    public class FillFromCodePresenter
    {
        private readonly List<BaseCodeParser> _parsers = new List<BaseCodeParser>();

        public FillFromCodePresenter(IFillFromCodeView view)
        {
            View = view;

            // Replaces the empty list from the field initializer. The factory receives the view,
            // so each parser can judge the view's input when CanParse is called with no arguments.
            _parsers = ParserFactory.BuildParsers(view);
        }

        public IFillFromCodeView View { get; private set; }

        public List<string> GetValidExtensions()
        {
            var extensions = new List<string>();
            foreach (var parser in _parsers)
            {
                // Turns each extension into a wildcard file filter, so an extension of ".txt"
                // becomes "*.txt".
                extensions.Add("*" + parser.Extension);
            }

            return extensions;
        }

        public string GetParserName()
        {
            foreach (var parser in _parsers)
            {
                if (parser.CanParse())
                    return parser.ParserName;
            }

            // Fallback used when no parser accepts the current input.
            return "Text";
        }

        public string GetParseExtension()
        {
            foreach (var parser in _parsers)
            {
                if (parser.CanParse())
                    return parser.Extension;
            }

            return ".txt";
        }

        public CodeGenProject ParseCode()
        {
            foreach (var parser in _parsers)
            {
                if (parser.CanParse())
                    return parser.ParseSourceCode();
            }

            // With no matching parser, an empty project is returned instead of null.
            return new CodeGenProject();
        }
    }
}
