/*
 * Builds a connection dialog from a connection string provider. The constructor first re-parses
 * the provider's current connection string so the fields open with its values. It then lays out a
 * three-column grid of fields, a grid of advanced options, the help links and the buttons.
 * Subclasses fill the grid by calling AddField and AddCheckBox from their own constructors. Values
 * go back to the provider only through ScreenToProvider, which both Accept and Test run first.
 * Accept stores the built string in ConnectionString and closes with OK, while Test reports
 * through message boxes that ShowMessages can turn off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders;

namespace TortaliaSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// What the three dialogs that DatabaseLogic.ShowForm opens share: one field for each data key
    /// of the provider, its advanced options, its help links, Test, OK and Cancel. OK puts the built
    /// string into the provider's ConnectionString.
    /// </summary>
    public class ConnectionForm : Form
    {
        /// <summary>
        /// Holds one text box per data key, and only for keys the provider has, because AddField
        /// returns early for the others.
        /// </summary>
        private readonly Dictionary<DataKey, TextBox> _fields = new Dictionary<DataKey, TextBox>();
        /// <summary>
        /// Uses a fixed 130-pixel label column, a stretching field column and an auto-sized third
        /// cell. Every row adds exactly three controls so the cells stay aligned.
        /// </summary>
        private readonly TableLayoutPanel _layout;
        /// <summary>
        /// Column 0 holds the option key and is read only; column 1 holds the editable value. Other
        /// methods reach them by index.
        /// </summary>
        private readonly DataGridView _advanced;

        protected ConnectionForm(BaseConnectionStringProvider provider)
        {
            Provider = provider;
            Text = provider.Name;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(520, 460);

            // The parse runs before any field exists, so AddField's GetValue reads the parsed
            // values; an empty string leaves the provider as it is.
            if (!string.IsNullOrEmpty(provider.ConnectionString))
                provider.ParseConnectionString(provider.ConnectionString);

            _layout = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 3, Padding = new Padding(8) };
            _layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            _layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            _layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            _advanced = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            _advanced.Columns.Add("Key", "Advanced");
            _advanced.Columns.Add("Value", "Value");
            _advanced.Columns[0].ReadOnly = true;
            // Rows follow the order of provider.Advanced. ScreenToProvider later writes each value
            // back by the key in column 0.
            foreach (var pair in provider.Advanced)
                _advanced.Rows.Add(pair.Key, pair.Value.Data);

            var help = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(8, 0, 8, 0) };
            foreach (string url in provider.HelpList)
            {
                var link = new LinkLabel { Text = url, AutoSize = true };
                // Each iteration captures its own url, so every link opens its own address.
                link.LinkClicked += (s, e) => OpenHelp(url);
                help.Controls.Add(link);
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(8) };
            // Cancel closes the form through its DialogResult. OK has none, so the form stays open
            // until Accept sets DialogResult itself.
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Name = "btnOK", Text = "OK" };
            var test = new Button { Name = "btnTest", Text = "Test" };
            ok.Click += (s, e) => Accept();
            test.Click += (s, e) => Test();
            // With right-to-left flow the first control added sits rightmost, so the order on
            // screen is Test, OK, Cancel.
            buttons.Controls.AddRange(new Control[] { cancel, ok, test });
            AcceptButton = ok;
            CancelButton = cancel;

            // WinForms docks the controls added last first. So _layout takes the top, the buttons
            // then the help take the bottom, and the Fill grid gets only what is left.
            Controls.Add(_advanced);
            Controls.Add(help);
            Controls.Add(buttons);
            Controls.Add(_layout);
        }

        /// <summary>
        /// The provider the dialog edits
        /// </summary>
        public BaseConnectionStringProvider Provider { get; private set; }

        /// <summary>
        /// Adds a labelled field for a data key the provider has
        /// </summary>
        protected TextBox AddField(DataKey key, string overrideLabel)
        {
            // Returns null when the provider has no property for the key, and no row is added;
            // callers keep the null.
            DataProperty prop = Provider.GetPropertyByKey(key);
            if (prop == null)
                return null;

            // The caller's label is used only when the provider asks for overridden labels and a
            // label was given; otherwise the property's own description is shown.
            string label = Provider.OverrideUserPasswordLabels && overrideLabel != null ? overrideLabel : prop.Description;
            var box = new TextBox { Name = "txt" + key, Dock = DockStyle.Fill, Text = Provider.GetValue(key) };
            if (key == DataKey.Password)
                box.UseSystemPasswordChar = true;

            _layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            _layout.Controls.Add(box);

            // Only the Database field of a provider with a file filter gets a browse button. Every
            // other row gets an empty label to fill its third cell.
            if (key == DataKey.Database && !string.IsNullOrEmpty(Provider.FileFilter))
            {
                var browse = new Button { Name = "btnBrowse", Text = "...", Width = 30 };
                browse.Click += (s, e) => Browse(box);
                _layout.Controls.Add(browse);
            }
            else
            {
                _layout.Controls.Add(new Label { AutoSize = true });
            }

            // The indexer replaces any earlier box for the same key. Both rows stay on screen, but
            // only the last box is read back.
            _fields[key] = box;
            return box;
        }

        /// <summary>
        /// Adds a check box to the fields
        /// </summary>
        protected CheckBox AddCheckBox(string text, bool value)
        {
            var check = new CheckBox { Text = text, Checked = value, AutoSize = true };
            // The check box sits in the middle column, with an empty label on each side to
            // complete the three-cell row.
            _layout.Controls.Add(new Label { AutoSize = true });
            _layout.Controls.Add(check);
            _layout.Controls.Add(new Label { AutoSize = true });
            return check;
        }

        /// <summary>
        /// The value typed for a data key
        /// </summary>
        public string GetField(DataKey key)
        {
            TextBox box;
            // Returns null for a key that has no field.
            return _fields.TryGetValue(key, out box) ? box.Text : null;
        }

        /// <summary>
        /// Types a value for a data key
        /// </summary>
        public void SetField(DataKey key, string value)
        {
            // Throws KeyNotFoundException when the key has no field.
            _fields[key].Text = value;
        }

        /// <summary>
        /// Sets the value of an advanced option
        /// </summary>
        public void SetAdvanced(string key, string value)
        {
            foreach (DataGridViewRow row in _advanced.Rows)
            {
                // Every row whose key matches is updated; a key that matches no row changes
                // nothing.
                if ((string)row.Cells[0].Value == key)
                    row.Cells[1].Value = value;
            }
        }

        /// <summary>
        /// Puts what is on the screen into the provider
        /// </summary>
        protected virtual void ScreenToProvider()
        {
            // EndEdit commits a cell still being edited, otherwise the value typed last would not
            // be read.
            _advanced.EndEdit();
            foreach (var field in _fields)
                Provider.SetValue(field.Key, field.Value.Text);

            foreach (DataGridViewRow row in _advanced.Rows)
                Provider.Advanced[(string)row.Cells[0].Value].Data = Convert.ToString(row.Cells[1].Value);
        }

        /// <summary>
        /// Builds the connection string into the provider and closes with OK
        /// </summary>
        public void Accept()
        {
            // The screen values must reach the provider before the string is built. Setting
            // DialogResult last closes the modal form.
            ScreenToProvider();
            Provider.ConnectionString = Provider.BuildConnectionString();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Tests the connection the screen describes; returns the error, or null when it opened
        /// </summary>
        public string Test()
        {
            try
            {
                // Runs inside the try, so a failure while copying values is reported the same way
                // as a failed connection.
                ScreenToProvider();
                Provider.TestConnection();
                ShowMessage("Test connection succeeded.", MessageBoxIcon.Information);
                return null;
            }
            catch (Exception ex)
            {
                // Unimplemented or unsupported testing gets a fixed message; any other failure
                // shows the exception's own message.
                string message = ex is NotImplementedException || ex is NotSupportedException
                    ? "Testing is not supported for " + Provider.Name
                    : ex.Message;
                ShowMessage(message, MessageBoxIcon.Warning);
                return message;
            }
        }

        /// <summary>
        /// Whether Test shows its result in a message box
        /// </summary>
        public bool ShowMessages { get; set; } = true;

        private void ShowMessage(string text, MessageBoxIcon icon)
        {
            // With ShowMessages off, Test still returns the message but shows nothing.
            if (ShowMessages)
                MessageBox.Show(this, text, Provider.Name, MessageBoxButtons.OK, icon);
        }

        private void Browse(TextBox box)
        {
            // In create mode a save dialog is used so a file that does not exist yet can be named;
            // otherwise an open dialog is used.
            FileDialog dialog = Provider.CreateDatabaseMode ? (FileDialog)new SaveFileDialog() : new OpenFileDialog();
            using (dialog)
            {
                dialog.Filter = Provider.FileFilter;
                dialog.DefaultExt = Provider.DefaultFileExtension;
                // The dialog starts from the path already typed, and the box changes only when the
                // user presses OK.
                dialog.FileName = box.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    box.Text = dialog.FileName;
            }
        }

        private static void OpenHelp(string url)
        {
            try
            {
                // Hands the address to the shell; any failure to start is swallowed so a help link
                // never breaks the dialog.
                Process.Start(url);
            }
            catch (Exception)
            {
                // No browser to open the link with
            }
        }
    }
}
