using System;
using System.Drawing;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace TortaliaSoftware.NetCodeGenerator
{
    /// <summary>
    /// How table and column names are written, and the schema owner; OK saves them to the global
    /// settings
    /// </summary>
    public class frmDatabaseNamingConventions : KryptonForm, IDatabaseNamingConventionsView
    {
        private readonly KryptonComboBox cboTableNamingConvention = new KryptonComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly KryptonComboBox cboColumnNamingConvention = new KryptonComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly KryptonTextBox txtSchemaOwner = new KryptonTextBox { Dock = DockStyle.Fill };

        public frmDatabaseNamingConventions()
        {
            Text = "Database Naming Conventions";
            string[] conventions = Enum.GetNames(typeof(NamingConvention));
            cboTableNamingConvention.Items.AddRange(conventions);
            cboColumnNamingConvention.Items.AddRange(conventions);
            DialogLayout.Build(this, new Size(460, 160),
                new[] { "Table Naming Convention", "Column Naming Convention", "Schema Owner" },
                new Control[] { cboTableNamingConvention, cboColumnNamingConvention, txtSchemaOwner },
                Save);
            Presenter = new DatabaseNamingConventionsPresenter(this);
            Presenter.Load();
        }

        public DatabaseNamingConventionsPresenter Presenter { get; private set; }

        public string TableNamingConvention { get => cboTableNamingConvention.Text; set => cboTableNamingConvention.SelectedItem = value; }

        public string ColumnNamingConvention { get => cboColumnNamingConvention.Text; set => cboColumnNamingConvention.SelectedItem = value; }

        public string SchemaOwner { get => txtSchemaOwner.Text; set => txtSchemaOwner.Text = value; }

        /// <summary>
        /// Saves the conventions to the global settings and closes with OK
        /// </summary>
        public void Save()
        {
            Presenter.Save();
            DialogResult = DialogResult.OK;
        }
    }
}
