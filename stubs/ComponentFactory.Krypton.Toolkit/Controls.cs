// Stand-in for ComponentFactory.Krypton.Toolkit (third-party WinForms toolkit, not served here):
// thin subclasses of the standard WinForms controls with the members the suite's forms call.
// Own code written from the callers; called members only.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ComponentFactory.Krypton.Toolkit
{
    public class KryptonForm : Form
    {
    }

    public class KryptonPanel : Panel, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonLabel : Label
    {
        public KryptonLabel()
        {
            AutoSize = true;
            Values = new ContentValues(this);
        }

        public ContentValues Values { get; }

        private LabelStyle _labelStyle;

        public LabelStyle LabelStyle
        {
            get { return _labelStyle; }
            set
            {
                _labelStyle = value;
                Font = new Font(Font, value == LabelStyle.BoldControl ? FontStyle.Bold : FontStyle.Regular);
            }
        }
    }

    public class KryptonButton : Button
    {
        public KryptonButton()
        {
            TextImageRelation = TextImageRelation.ImageBeforeText;
            Values = new ContentValues(this);
            ToolTipValues = new ToolTipValues(this);
        }

        public ContentValues Values { get; }

        public ToolTipValues ToolTipValues { get; }
    }

    public class KryptonCheckBox : CheckBox
    {
        public KryptonCheckBox()
        {
            AutoSize = true;
            Values = new ContentValues(this);
            ToolTipValues = new ToolTipValues(this);
        }

        public ContentValues Values { get; }

        public ToolTipValues ToolTipValues { get; }
    }

    public class KryptonTextBox : TextBox
    {
    }

    public class KryptonMaskedTextBox : MaskedTextBox
    {
        public KryptonMaskedTextBox()
        {
            ToolTipValues = new ToolTipValues(this);
        }

        public ToolTipValues ToolTipValues { get; }
    }

    public class KryptonListBox : ListBox
    {
    }

    public class KryptonComboBox : ComboBox, ISupportInitialize
    {
        public KryptonComboBox()
        {
            ToolTipValues = new ToolTipValues(this);
        }

        public ComboBoxStateCommon StateCommon { get; } = new ComboBoxStateCommon();

        public ToolTipValues ToolTipValues { get; }

        /// <summary>An empty text for no item (Mono's ComboBox throws on null).</summary>
        public new string GetItemText(object item)
        {
            return item == null ? string.Empty : base.GetItemText(item);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// A DateTimePicker whose Value holds any date (the picker shows it within its own range)
    /// and whose ValueNullable is a separate value the caller sets and reads back.
    /// </summary>
    public class KryptonDateTimePicker : DateTimePicker
    {
        private DateTime _value = DateTime.Now;
        private bool _setting;

        public KryptonDateTimePicker()
        {
            ToolTipValues = new ToolTipValues(this);
        }

        public ToolTipValues ToolTipValues { get; }

        public new DateTime Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _setting = true;
                try
                {
                    base.Value = value < MinDate ? MinDate : value > MaxDate ? MaxDate : value;
                }
                finally
                {
                    _setting = false;
                }
            }
        }

        public object ValueNullable { get; set; }

        protected override void OnValueChanged(EventArgs eventargs)
        {
            if (!_setting) _value = base.Value;
            base.OnValueChanged(eventargs);
        }
    }

    /// <summary>A group box whose controls go on its Panel; Values.Heading is its caption.</summary>
    public class KryptonGroupBox : GroupBox, ISupportInitialize
    {
        public KryptonGroupBox()
        {
            Values = new ContentValues(this);
            Panel = new KryptonGroupBoxPanel { Dock = DockStyle.Fill };
            Controls.Add(Panel);
        }

        public ContentValues Values { get; }

        public KryptonGroupBoxPanel Panel { get; }

        /// <summary>
        /// The panel takes its size at once, also while layout is suspended, so that the anchors of
        /// the controls a form places on it next are measured against its real size
        /// </summary>
        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            Panel.Bounds = DisplayRectangle;
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class KryptonGroupBoxPanel : KryptonPanel
    {
    }

    /// <summary>A split container whose Panel1/Panel2 are panels filling the two sides.</summary>
    public class KryptonSplitContainer : SplitContainer, ISupportInitialize
    {
        public KryptonSplitContainer()
        {
            Panel1 = new KryptonSplitterPanel { Dock = DockStyle.Fill };
            Panel2 = new KryptonSplitterPanel { Dock = DockStyle.Fill };
            base.Panel1.Controls.Add(Panel1);
            base.Panel2.Controls.Add(Panel2);
        }

        public new KryptonSplitterPanel Panel1 { get; }

        public new KryptonSplitterPanel Panel2 { get; }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class KryptonSplitterPanel : KryptonPanel
    {
    }

    public class KryptonDataGridView : DataGridView
    {
    }

    public class KryptonDataGridViewTextBoxColumn : DataGridViewTextBoxColumn
    {
    }

    public class KryptonDataGridViewCheckBoxColumn : DataGridViewCheckBoxColumn
    {
        public KryptonDataGridViewCheckBoxColumn()
        {
        }

        public KryptonDataGridViewCheckBoxColumn(bool threeState)
            : base(threeState)
        {
        }
    }

    /// <summary>A combo box column that also holds the auto-complete settings the callers give it.</summary>
    public class KryptonDataGridViewComboBoxColumn : DataGridViewComboBoxColumn
    {
        public AutoCompleteMode AutoCompleteMode { get; set; }

        public AutoCompleteSource AutoCompleteSource { get; set; }

        public AutoCompleteStringCollection AutoCompleteCustomSource { get; } = new AutoCompleteStringCollection();
    }
}
