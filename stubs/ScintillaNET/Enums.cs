// Stand-in for ScintillaNET (third-party editor control, not served here): the enums and the
// event data its callers in the suite use. Own code written from the callers; called members only.
using System;

namespace ScintillaNET
{
    /// <summary>The lexer that colours the text; here it is kept only as a setting.</summary>
    public enum Lexer
    {
        Null,
        Batch,
        Cpp,
        Css,
        Hypertext,
        Json,
        Markdown,
        Python,
        Sql,
        Vb
    }

    public enum WrapMode
    {
        None,
        Word
    }

    public enum IndentView
    {
        None,
        LookBoth
    }

    public enum MarginType
    {
        Symbol,
        Number
    }

    public enum IndicatorStyle
    {
        Plain,
        FullBox
    }

    /// <summary>Data of the Insert event: where the text went in and what it was.</summary>
    public class ModificationEventArgs : EventArgs
    {
        public ModificationEventArgs(int position, string text)
        {
            Position = position;
            Text = text;
        }

        public int Position { get; }

        public string Text { get; }
    }
}
