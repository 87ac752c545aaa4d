/*
 * Maps file extensions to shared ILexerStyle instances: the static constructor asks each style
 * class for its extensions and adds one dictionary entry per extension, and GetLexerStyle looks an
 * extension up.
 */
using System.Collections.Generic;

namespace KellermanSoftware.CodeSearcher.LexerStyles
{
    public static class LexerFactory
    {
        private static readonly Dictionary<string, ILexerStyle> _lexerMap;

        static LexerFactory()
        {
            _lexerMap = new Dictionary<string, ILexerStyle>();

            AddLexerToMap(new BatchLexerStyle());
            AddLexerToMap(new CppLexerStyle());
            AddLexerToMap(new CssLexerStyle());
            AddLexerToMap(new HtmlLexerStyle());
            AddLexerToMap(new JsonLexerStyle());
            AddLexerToMap(new MarkdownLexerStyle());
            AddLexerToMap(new PythonLexerStyle());
            AddLexerToMap(new SqlLexerStyle());
            AddLexerToMap(new VbLexerStyle());
            AddLexerToMap(new XmlLexerStyle());
        }

        public static ILexerStyle GetLexerStyle(string ext)
        {
            // Keys are compared exactly as stored, so ".HTML" finds nothing while ".html" does; an
            // unknown extension gives null, and a null ext throws from ContainsKey.
            if (_lexerMap.ContainsKey(ext))
            {
                return _lexerMap[ext];
            }

            return null;
        }

        private static void AddLexerToMap(ILexerStyle lexerStyle)
        {
            foreach (var item in lexerStyle.GetSupportedExtensions())
            {
                // Add throws on a repeated extension, which would make the static constructor fail
                // and the class unusable.
                _lexerMap.Add(item, lexerStyle);
            }
        }
    }
}
