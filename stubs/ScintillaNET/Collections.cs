// Stand-in for ScintillaNET (third-party editor control, not served here): the Styles, Margins,
// Indicators and Lines of the Scintilla control. Own code written from the callers; called
// members only.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace ScintillaNET
{
    /// <summary>A numbered text style; the constants name the indices the callers use.</summary>
    public class Style
    {
        public const int Default = 32;
        public const int LineNumber = 33;
        public const int IndentGuide = 37;

        /// <summary>Style indices of the JavaScript/JSON family of lexers.</summary>
        public static class Js
        {
            public const int Default = 0;
            public const int Number = 4;
            public const int Double = 6;
            public const int Char = 7;
            public const int Primary = 9;
            public const int Operator = 10;
            public const int Identifier = 11;
            public const int Stringeol = 12;
            public const int Verbatim = 13;
            public const int Regex = 14;
            public const int Commentline = 2;
            public const int Commentlinedoc = 15;
        }

        internal Style()
        {
            Reset();
        }

        public Color ForeColor { get; set; }
        public Color BackColor { get; set; }
        public string Font { get; set; }
        public int Size { get; set; }

        internal void Reset()
        {
            ForeColor = Color.Black;
            BackColor = Color.White;
            Font = "Courier New";
            Size = 10;
        }

        internal void CopyFrom(Style other)
        {
            ForeColor = other.ForeColor;
            BackColor = other.BackColor;
            Font = other.Font;
            Size = other.Size;
        }
    }

    public class StyleCollection
    {
        private readonly Style[] _styles = new Style[256];

        internal StyleCollection()
        {
            for (int i = 0; i < _styles.Length; i++) _styles[i] = new Style();
        }

        public Style this[int index] => _styles[index];

        internal int Count => _styles.Length;
    }

    public class Margin
    {
        public int Width { get; set; }
        public MarginType Type { get; set; }
        public bool Sensitive { get; set; }
        public uint Mask { get; set; }
    }

    public class MarginCollection
    {
        private readonly Margin[] _margins = { new Margin(), new Margin(), new Margin(), new Margin(), new Margin() };

        public Margin this[int index] => _margins[index];
    }

    /// <summary>How an indicator draws; the ranges it covers are kept by the Scintilla control.</summary>
    public class Indicator
    {
        public IndicatorStyle Style { get; set; }
        public bool Under { get; set; }
        public Color ForeColor { get; set; }
        public int Alpha { get; set; }
        public int OutlineAlpha { get; set; }
    }

    public class IndicatorCollection
    {
        private readonly Indicator[] _indicators = new Indicator[32];

        internal IndicatorCollection()
        {
            for (int i = 0; i < _indicators.Length; i++) _indicators[i] = new Indicator();
        }

        public Indicator this[int index] => _indicators[index];
    }

    /// <summary>A line of the text: Position is its first character, EndPosition is after its line end.</summary>
    public class Line
    {
        internal Line(int position, int endPosition)
        {
            Position = position;
            EndPosition = endPosition;
        }

        public int Position { get; }
        public int EndPosition { get; }
        public int Length => EndPosition - Position;
    }

    /// <summary>The lines of the control's current text (a line ends after \r\n, \n or \r).</summary>
    public class LineCollection : IEnumerable<Line>
    {
        private readonly Scintilla _owner;

        internal LineCollection(Scintilla owner)
        {
            _owner = owner;
        }

        public IEnumerator<Line> GetEnumerator() => Split().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private List<Line> Split()
        {
            string text = _owner.Text;
            var lines = new List<Line>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                if (text[i] == '\n' || text[i] == '\r')
                {
                    lines.Add(new Line(start, i + 1));
                    start = i + 1;
                }
            }

            lines.Add(new Line(start, text.Length));
            return lines;
        }
    }
}
