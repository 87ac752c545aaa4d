// Stand-in for ScintillaNET's Scintilla editor control (third-party, not served here): a Control
// over a plain multi-line TextBox. It keeps the text, styles, margins and the indicator ranges
// that callers fill and clear, so a caller can read back what it highlighted (IndicatorAllOnFor);
// it draws no colours of its own beyond the default style's font and colours.
// Own code written from the callers; called members only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : Control
    {
        private readonly TextBox _editor;
        private readonly List<IndicatorRange> _ranges = new List<IndicatorRange>();
        private string _text = string.Empty;
        private bool _updatingEditor;
        private WrapMode _wrapMode = WrapMode.None;

        public Scintilla()
        {
            Styles = new StyleCollection();
            Margins = new MarginCollection();
            Indicators = new IndicatorCollection();
            Lines = new LineCollection(this);
            Infrastructure = new ScintillaInfrastructure(this);

            _editor = new TextBox
            {
                Multiline = true,
                AcceptsTab = true,
                AcceptsReturn = true,
                HideSelection = false,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill
            };
            _editor.TextChanged += (s, e) =>
            {
                if (!_updatingEditor) ChangeText(_editor.Text, true);
            };
            _editor.KeyDown += (s, e) => OnKeyDown(e);
            Controls.Add(_editor);
        }

        /// <summary>Raised after text is inserted, by the user or by setting Text.</summary>
        public event EventHandler<ModificationEventArgs> Insert;

        public StyleCollection Styles { get; }

        public MarginCollection Margins { get; }

        public IndicatorCollection Indicators { get; }

        public LineCollection Lines { get; }

        /// <summary>The style reset as the callers reach it through Infrastructure.</summary>
        public ScintillaInfrastructure Infrastructure { get; }

        public Lexer Lexer { get; set; }

        public IndentView IndentationGuides { get; set; }

        public WrapMode WrapMode
        {
            get { return _wrapMode; }
            set
            {
                _wrapMode = value;
                _editor.WordWrap = value != WrapMode.None;
            }
        }

        public override string Text
        {
            get { return _text; }
            set
            {
                // Replacing the whole text drops every indicator range.
                _ranges.Clear();
                ChangeText(value ?? string.Empty, false);
            }
        }

        public int TextLength => _text.Length;

        public int CurrentPosition => _editor.SelectionStart;

        public string SelectedText => _editor.SelectedText;

        /// <summary>The indicator that IndicatorFillRange and IndicatorClearRange act on.</summary>
        public int IndicatorCurrent { get; set; }

        public void GotoPosition(int position)
        {
            _editor.SelectionStart = Math.Max(0, Math.Min(position, _text.Length));
            _editor.SelectionLength = 0;
        }

        public void ScrollCaret()
        {
            _editor.ScrollToCaret();
        }

        public void SetSelectionBackColor(bool use, Color color)
        {
        }

        public void SetKeywords(int set, string keywords)
        {
        }

        /// <summary>Puts the default style back to its first values.</summary>
        public void StyleResetDefault()
        {
            Styles[Style.Default].Reset();
        }

        /// <summary>Copies the default style to every style and shows its font and colours.</summary>
        public void StyleClearAll()
        {
            Style style = Styles[Style.Default];
            for (int i = 0; i < Styles.Count; i++)
            {
                if (i != Style.Default) Styles[i].CopyFrom(style);
            }

            _editor.Font = new Font(style.Font, style.Size);
            _editor.ForeColor = style.ForeColor;
            _editor.BackColor = style.BackColor;
        }

        /// <summary>Marks position .. position + length with the current indicator.</summary>
        public void IndicatorFillRange(int position, int length)
        {
            if (length <= 0) return;
            IndicatorClearRange(position, length);
            _ranges.Add(new IndicatorRange(IndicatorCurrent, position, position + length));
        }

        /// <summary>Removes the current indicator from position .. position + length.</summary>
        public void IndicatorClearRange(int position, int length)
        {
            int end = position + length;
            for (int i = _ranges.Count - 1; i >= 0; i--)
            {
                IndicatorRange range = _ranges[i];
                if (range.Indicator != IndicatorCurrent || range.End <= position || range.Start >= end) continue;
                _ranges.RemoveAt(i);
                if (range.Start < position) _ranges.Add(new IndicatorRange(range.Indicator, range.Start, position));
                if (range.End > end) _ranges.Add(new IndicatorRange(range.Indicator, end, range.End));
            }
        }

        /// <summary>A bit for each indicator (0-31) that covers the character at position.</summary>
        public uint IndicatorAllOnFor(int position)
        {
            uint bits = 0;
            foreach (IndicatorRange range in _ranges)
            {
                if (range.Start <= position && position < range.End) bits |= 1u << range.Indicator;
            }

            return bits;
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            _editor.ContextMenuStrip = ContextMenuStrip;
            base.OnContextMenuStripChanged(e);
        }

        private void ChangeText(string text, bool fromEditor)
        {
            string old = _text;
            if (old == text) return;

            // The changed span: what is left between the common start and the common end.
            int start = 0;
            while (start < old.Length && start < text.Length && old[start] == text[start]) start++;
            int tail = 0;
            while (tail < old.Length - start && tail < text.Length - start
                   && old[old.Length - 1 - tail] == text[text.Length - 1 - tail]) tail++;
            int oldEnd = old.Length - tail;
            int delta = text.Length - old.Length;

            // Ranges before the change stay, ranges after it move with the text, the changed span loses its marks.
            for (int i = _ranges.Count - 1; i >= 0; i--)
            {
                IndicatorRange range = _ranges[i];
                if (range.End <= start) continue;
                _ranges.RemoveAt(i);
                if (range.Start < start) _ranges.Add(new IndicatorRange(range.Indicator, range.Start, start));
                if (range.End > oldEnd)
                {
                    _ranges.Add(new IndicatorRange(range.Indicator, Math.Max(range.Start, oldEnd) + delta, range.End + delta));
                }
            }

            _text = text;
            if (!fromEditor)
            {
                _updatingEditor = true;
                try
                {
                    _editor.Text = text;
                }
                finally
                {
                    _updatingEditor = false;
                }
            }

            OnTextChanged(EventArgs.Empty);
            string inserted = text.Substring(start, text.Length - tail - start);
            if (inserted.Length > 0) Insert?.Invoke(this, new ModificationEventArgs(start, inserted));
        }

        private struct IndicatorRange
        {
            public IndicatorRange(int indicator, int start, int end)
            {
                Indicator = indicator;
                Start = start;
                End = end;
            }

            public int Indicator { get; }
            public int Start { get; }
            public int End { get; }
        }
    }

    /// <summary>What the callers reach through Scintilla.Infrastructure: the default style reset.</summary>
    public class ScintillaInfrastructure
    {
        private readonly Scintilla _owner;

        internal ScintillaInfrastructure(Scintilla owner)
        {
            _owner = owner;
        }

        public void StyleResetDefault()
        {
            _owner.StyleResetDefault();
        }
    }
}
