// Stand-in for ComponentFactory.Krypton.Toolkit (third-party WinForms toolkit, not served here):
// the value holders that the suite's forms set on Krypton controls (Values, ToolTipValues,
// StateCommon) and the enums they use. Own code written from the callers; called members only.
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    /// <summary>Horizontal alignment of a palette content (StateCommon...Content.TextH).</summary>
    public enum PaletteRelativeAlign
    {
        Inherit,
        Near
    }

    /// <summary>Look of a KryptonLabel.</summary>
    public enum LabelStyle
    {
        NormalControl,
        BoldControl
    }

    /// <summary>
    /// The Values of a control (Text, Heading, Image): Text and Heading are the control's own
    /// Text; Image goes to the control where it can show one.
    /// </summary>
    public class ContentValues
    {
        private readonly Control _owner;
        private Image _image;

        public ContentValues(Control owner)
        {
            _owner = owner;
        }

        public string Text
        {
            get { return _owner.Text; }
            set { _owner.Text = value; }
        }

        public string Heading
        {
            get { return _owner.Text; }
            set { _owner.Text = value; }
        }

        public Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                if (_owner is ButtonBase button) button.Image = value;
                else if (_owner is Label label) label.Image = value;
            }
        }
    }

    /// <summary>The ToolTipValues of a control: shown as a plain tool tip when enabled.</summary>
    public class ToolTipValues
    {
        private static readonly ToolTip ToolTip = new ToolTip();
        private readonly Control _owner;
        private string _description;
        private string _heading;
        private bool _enableToolTips;

        public ToolTipValues(Control owner)
        {
            _owner = owner;
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; Apply(); }
        }

        public string Heading
        {
            get { return _heading; }
            set { _heading = value; Apply(); }
        }

        public bool EnableToolTips
        {
            get { return _enableToolTips; }
            set { _enableToolTips = value; Apply(); }
        }

        public Image Image { get; set; }

        private void Apply()
        {
            string text = string.IsNullOrEmpty(_heading) ? _description
                : string.IsNullOrEmpty(_description) ? _heading
                : _heading + "\n" + _description;
            ToolTip.SetToolTip(_owner, _enableToolTips ? text : null);
        }
    }

    /// <summary>StateCommon of a KryptonComboBox: StateCommon.ComboBox.Content.TextH.</summary>
    public class ComboBoxStateCommon
    {
        public ComboBoxPaletteState ComboBox { get; } = new ComboBoxPaletteState();
    }

    public class ComboBoxPaletteState
    {
        public PaletteContentValues Content { get; } = new PaletteContentValues();
    }

    public class PaletteContentValues
    {
        public PaletteRelativeAlign TextH { get; set; }
    }
}
