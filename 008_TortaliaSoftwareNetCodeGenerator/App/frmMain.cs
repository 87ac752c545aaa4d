using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace TortaliaSoftware.NetCodeGenerator
{
    /// <summary>
    /// The main window: the project's entities and their properties, the template and output
    /// folders, and the commands of CodeGenPresenter (project file, import from a database or from
    /// code, settings dialogs, generation with progress and cancel).
    /// </summary>
    public class frmMain : KryptonForm, ICodeGenView
    {
        private const string ProgramTitle = "NET Code Generator";

        private readonly MenuStrip menuMain = new MenuStrip();
        private readonly KryptonListBox lstEntities = new KryptonListBox { Dock = DockStyle.Fill, Name = "lstEntities" };
        private readonly DataGridView gridProperties = new DataGridView { Dock = DockStyle.Fill, Name = "gridProperties", AutoGenerateColumns = false };
        private readonly KryptonTextBox txtTemplateDirectory = new KryptonTextBox { Dock = DockStyle.Fill, Name = "txtTemplateDirectory" };
        private readonly KryptonTextBox txtOutputDirectory = new KryptonTextBox { Dock = DockStyle.Fill, Name = "txtOutputDirectory" };
        private readonly KryptonButton btnAddEntity = new KryptonButton { Text = "Add" };
        private readonly KryptonButton btnRenameEntity = new KryptonButton { Text = "Rename" };
        private readonly KryptonButton btnDeleteEntity = new KryptonButton { Text = "Delete" };
        private readonly KryptonButton btnSaveKeyword = new KryptonButton { Text = "Save as Keyword", Width = 130 };
        private readonly KryptonButton btnGenerate = new KryptonButton { Text = "Generate" };
        private readonly KryptonButton btnCancel = new KryptonButton { Text = "Cancel" };
        private readonly KryptonButton btnOpenSolution = new KryptonButton { Text = "Open Result", Width = 110 };
        private readonly ToolStripStatusLabel lblOperationStatus = new ToolStripStatusLabel();
        private readonly ToolStripProgressBar progressBar = new ToolStripProgressBar();
        private readonly ToolStripStatusLabel lblGenerationStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly List<ToolStripItem> _idleOnlyItems = new List<ToolStripItem>();
        private ToolStripItem _mnuCancel;

        private List<CodeGenEntity> _entities = new List<CodeGenEntity>();
        private CodeGenEntity _selectedEntity;
        private bool _isDirty;
        private bool _loadingEntities;

        public frmMain()
        {
            Text = ProgramTitle;
            ClientSize = new Size(1000, 650);
            StartPosition = FormStartPosition.CenterScreen;
            Icon = (Icon)new ComponentResourceManager(typeof(frmMain)).GetObject("$this.Icon");
            BuildMenu();
            BuildLayout();
            Presenter = new CodeGenPresenter(this);
            Load += (s, e) => Run(OnLoad);
        }

        public CodeGenPresenter Presenter { get; private set; }

        #region ICodeGenView

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                _isDirty = value;
                OnUi(() => Text = ProgramTitle + (_isDirty ? " *" : string.Empty));
            }
        }

        public ViewState State { get; set; }

        public CodeGenProject Project { get; set; }

        public List<CodeGenEntity> Entities
        {
            get => _entities;
            set
            {
                _entities = value ?? new List<CodeGenEntity>();
                _loadingEntities = true;
                lstEntities.Items.Clear();
                lstEntities.Items.AddRange(_entities.Select(o => (object)o.Name).ToArray());
                _loadingEntities = false;
                SelectedEntity = _entities.Contains(_selectedEntity) ? _selectedEntity : null;
            }
        }

        public CodeGenEntity SelectedEntity
        {
            get => _selectedEntity;
            set
            {
                _selectedEntity = value;
                _loadingEntities = true;
                lstEntities.SelectedIndex = value == null ? -1 : _entities.IndexOf(value);
                _loadingEntities = false;
                gridProperties.AllowUserToAddRows = value != null;
                gridProperties.DataSource = value == null ? null : new BindingList<CodeGenProp>(value.Properties);
                UpdateState();
            }
        }

        public List<CodeGenProp> Properties
        {
            get => _selectedEntity?.Properties;
            set
            {
                if (_selectedEntity == null)
                    return;
                _selectedEntity.Properties = value;
                SelectedEntity = _selectedEntity;
            }
        }

        public string TemplateDirectory { get => txtTemplateDirectory.Text; set => txtTemplateDirectory.Text = value; }

        public string OutputDirectory { get => txtOutputDirectory.Text; set => txtOutputDirectory.Text = value; }

        public int Progress
        {
            get => progressBar.Value;
            set => OnUi(() => progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value)));
        }

        public string OperationStatus
        {
            get => lblOperationStatus.Text;
            set => OnUi(() => lblOperationStatus.Text = value);
        }

        public string GenerationStatus
        {
            get => lblGenerationStatus.Text;
            set => OnUi(() => lblGenerationStatus.Text = value);
        }

        public void UpdateState()
        {
            OnUi(() =>
            {
                bool generating = State == ViewState.Generating;
                foreach (ToolStripItem item in _idleOnlyItems)
                    item.Enabled = !generating;
                _mnuCancel.Enabled = generating;
                btnCancel.Enabled = generating;
                btnGenerate.Enabled = !generating && _entities.Count > 0;
                btnAddEntity.Enabled = !generating;
                btnRenameEntity.Enabled = btnDeleteEntity.Enabled = !generating && _selectedEntity != null;
                btnSaveKeyword.Enabled = !generating && _selectedEntity != null;
                gridProperties.ReadOnly = generating;
            });
        }

        public virtual void MessageBoxWarning(string text, string caption)
        {
            OnUi(() => GuiUtility.MessageBoxWarning(text, caption));
        }

        public virtual string OpenFile(string title, string initialDirectory, string filter)
        {
            using (var dialog = new OpenFileDialog { Title = title, InitialDirectory = initialDirectory, Filter = filter })
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : string.Empty;
        }

        public virtual string SaveFile(string title, string initialDirectory, string filter, string defaultExt)
        {
            using (var dialog = new SaveFileDialog { Title = title, InitialDirectory = initialDirectory, Filter = filter, DefaultExt = defaultExt.TrimStart('*', '.') })
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : string.Empty;
        }

        public virtual void HandleException(Exception ex)
        {
            OnUi(() => GuiException.HandleException(ex));
        }

        public void DoEvents()
        {
            Application.DoEvents();
        }

        public void ClearStatusBar()
        {
            Progress = 0;
            OperationStatus = string.Empty;
            GenerationStatus = string.Empty;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Opens the last project and finds the template folder when the project names none
        /// </summary>
        private void OnLoad()
        {
            Presenter.OpenLastProject();
            if (string.IsNullOrEmpty(TemplateDirectory))
            {
                try
                {
                    TemplateDirectory = Presenter.GetDefaultTemplatePath();
                }
                catch (DirectoryNotFoundException)
                {
                    // No template folder here: the user picks one
                }
            }

            UpdateState();
        }

        /// <summary>
        /// Imports the tables picked in the database dialog as entities
        /// </summary>
        public void ImportFromDatabase()
        {
            using (var dialog = new frmFillFromDatabase())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                Entities = Presenter.ConvertTablesToEntities(dialog.Tables);
                SelectedEntity = Entities.FirstOrDefault();
                IsDirty = true;
            }
        }

        /// <summary>
        /// Adds the entities parsed from pasted code or text to the project
        /// </summary>
        public void ImportFromCode()
        {
            Presenter.BuildProject();
            using (var dialog = new frmFillFromCode { Project = Project })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                Entities = Project.Entities.OrderBy(o => o.Name).ToList();
                SelectedEntity = Entities.FirstOrDefault();
                IsDirty = true;
            }
        }

        private void EditProjectInformation()
        {
            using (var dialog = new frmProjectInformation(Project))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    IsDirty = true;
            }
        }

        private void ShowDialogForm(Form dialog)
        {
            using (dialog)
                dialog.ShowDialog(this);
        }

        private void Generate()
        {
            Presenter.BuildProject();
            Presenter.GenerateCode();
        }

        private void AddEntity()
        {
            string name = GuiUtility.InputBox("Entity name", "Add Entity", string.Empty).Trim();
            if (!string.IsNullOrEmpty(name))
                Presenter.AddEntity(name, true);
        }

        private void RenameEntity()
        {
            if (SelectedEntity == null)
                return;

            string name = GuiUtility.InputBox("Entity name", "Rename Entity", SelectedEntity.Name).Trim();
            if (!string.IsNullOrEmpty(name) && name != SelectedEntity.Name)
                Presenter.RenameEntity(SelectedEntity.Name, name);
        }

        private void DeleteEntity()
        {
            if (SelectedEntity != null)
                Presenter.DeleteEntity(SelectedEntity.Name);
        }

        private void SaveKeyword()
        {
            if (gridProperties.CurrentRow?.DataBoundItem is CodeGenProp prop)
                Presenter.SaveFieldAsKeyword(prop);
        }

        private void PropertyEdited(int rowIndex, int columnIndex)
        {
            IsDirty = true;
            if (gridProperties.Columns[columnIndex].DataPropertyName != nameof(CodeGenProp.Name) || SelectedEntity == null)
                return;

            Presenter.SetDataTypeBasedOnPropertyName(rowIndex);
            Presenter.PreventDuplicateColumns(SelectedEntity);
            gridProperties.Refresh();
        }

        private void BrowseFolder(TextBox box)
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = box.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    box.Text = dialog.SelectedPath;
                    IsDirty = true;
                }
            }
        }

        #endregion

        #region Layout

        private void BuildMenu()
        {
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(IdleItem("&New", () => Presenter.NewProject()));
            file.DropDownItems.Add(IdleItem("&Open...", () => Presenter.OpenProject()));
            file.DropDownItems.Add(IdleItem("Open &Last Project", () => Presenter.OpenLastProject()));
            file.DropDownItems.Add(IdleItem("&Save", () => Presenter.SaveProject()));
            file.DropDownItems.Add(IdleItem("Save &As...", () => Presenter.SaveAsProject()));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(Item("E&xit", Close));

            var import = new ToolStripMenuItem("&Import");
            import.DropDownItems.Add(IdleItem("From &Database...", ImportFromDatabase));
            import.DropDownItems.Add(IdleItem("From &Code or Text...", ImportFromCode));

            var settings = new ToolStripMenuItem("&Settings");
            settings.DropDownItems.Add(IdleItem("&Project Information...", EditProjectInformation));
            settings.DropDownItems.Add(IdleItem("&Code Naming Conventions...", () => ShowDialogForm(new frmCodeNamingConventions())));
            settings.DropDownItems.Add(IdleItem("&Database Naming Conventions...", () => ShowDialogForm(new frmDatabaseNamingConventions())));
            settings.DropDownItems.Add(IdleItem("&TextTransform Location...", () => Presenter.SetTextTransformPath()));

            var generate = new ToolStripMenuItem("&Generate");
            generate.DropDownItems.Add(IdleItem("&Generate Code", Generate));
            _mnuCancel = generate.DropDownItems.Add("&Cancel");
            _mnuCancel.Click += (s, e) => Run(Presenter.Cancel);
            generate.DropDownItems.Add(Item("&Open Result", () => Presenter.OpenSolution(TemplateDirectory)));

            menuMain.Items.AddRange(new ToolStripItem[] { file, import, settings, generate });
        }

        private void BuildLayout()
        {
            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            Load += (s, e) => split.SplitterDistance = 260;

            var entityButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            entityButtons.Controls.AddRange(new Control[] { btnAddEntity, btnRenameEntity, btnDeleteEntity });
            split.Panel1.Controls.Add(lstEntities);
            split.Panel1.Controls.Add(entityButtons);
            split.Panel1.Controls.Add(new KryptonLabel { Text = "Entities", Dock = DockStyle.Top });

            var dataTypes = new[] { string.Empty }.Concat(Enum.GetNames(typeof(DataType))).ToArray();
            var controlTypes = new[] { string.Empty }.Concat(Enum.GetNames(typeof(ControlType))).ToArray();
            gridProperties.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Property", DataPropertyName = nameof(CodeGenProp.Name), Width = 200 });
            gridProperties.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "Data Type", DataPropertyName = nameof(CodeGenProp.DataTypeString), DataSource = dataTypes, Width = 130 });
            gridProperties.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Length", DataPropertyName = nameof(CodeGenProp.Length), Width = 70 });
            gridProperties.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Allow Null", DataPropertyName = nameof(CodeGenProp.AllowNull), Width = 70 });
            gridProperties.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "Control", DataPropertyName = nameof(CodeGenProp.ControlTypeString), DataSource = controlTypes, Width = 140 });
            gridProperties.CellEndEdit += (s, e) => Run(() => PropertyEdited(e.RowIndex, e.ColumnIndex));
            gridProperties.DataError += (s, e) => e.ThrowException = false;
            var propertyButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            propertyButtons.Controls.Add(btnSaveKeyword);
            split.Panel2.Controls.Add(gridProperties);
            split.Panel2.Controls.Add(propertyButtons);
            split.Panel2.Controls.Add(new KryptonLabel { Text = "Properties", Dock = DockStyle.Top });

            var folders = new TableLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, ColumnCount = 3, Padding = new Padding(4) };
            folders.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            folders.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            folders.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            AddFolderRow(folders, "Template Directory", txtTemplateDirectory);
            AddFolderRow(folders, "Output Directory", txtOutputDirectory);
            var actions = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
            actions.Controls.AddRange(new Control[] { btnGenerate, btnCancel, btnOpenSolution });
            folders.Controls.Add(new Label());
            folders.Controls.Add(actions);

            var status = new StatusStrip();
            status.Items.AddRange(new ToolStripItem[] { lblOperationStatus, progressBar, lblGenerationStatus });

            Controls.Add(split);
            Controls.Add(folders);
            Controls.Add(status);
            Controls.Add(menuMain);
            MainMenuStrip = menuMain;

            lstEntities.SelectedIndexChanged += (s, e) =>
            {
                if (!_loadingEntities)
                    SelectedEntity = lstEntities.SelectedIndex < 0 ? null : _entities[lstEntities.SelectedIndex];
            };
            btnAddEntity.Click += (s, e) => Run(AddEntity);
            btnRenameEntity.Click += (s, e) => Run(RenameEntity);
            btnDeleteEntity.Click += (s, e) => Run(DeleteEntity);
            btnSaveKeyword.Click += (s, e) => Run(SaveKeyword);
            btnGenerate.Click += (s, e) => Run(Generate);
            btnCancel.Click += (s, e) => Run(Presenter.Cancel);
            btnOpenSolution.Click += (s, e) => Run(() => Presenter.OpenSolution(TemplateDirectory));
            txtTemplateDirectory.TextChanged += (s, e) => IsDirty = true;
            txtOutputDirectory.TextChanged += (s, e) => IsDirty = true;
        }

        private void AddFolderRow(TableLayoutPanel table, string label, KryptonTextBox box)
        {
            var browse = new KryptonButton { Text = "...", Width = 30 };
            browse.Click += (s, e) => Run(() => BrowseFolder(box));
            table.Controls.Add(new KryptonLabel { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(box);
            table.Controls.Add(browse);
        }

        private ToolStripItem Item(string text, Action action)
        {
            var item = new ToolStripMenuItem(text);
            item.Click += (s, e) => Run(action);
            return item;
        }

        private ToolStripItem IdleItem(string text, Action action)
        {
            ToolStripItem item = Item(text, action);
            _idleOnlyItems.Add(item);
            return item;
        }

        /// <summary>
        /// Runs a command and shows what it throws
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Generation reports from worker threads: the controls are changed on the window's thread
        /// </summary>
        private void OnUi(Action action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        #endregion
    }
}
