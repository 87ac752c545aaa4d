/*
 * A dialog where the user types, opens or saves source text in a Scintilla editor, has a presenter
 * parse it into entities, and appends those entities to the caller's Project. The presenter gets
 * this form as its view and reads the editor text and root name through Code and RootEntity. Every
 * edit raises both TextChanged and Insert, and both call UpdateDetection. That method asks the
 * presenter, at most about twice a second, which parser extension fits and restyles the editor
 * when it changes. Project must be set before Parse is pressed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using KellermanSoftware.Common.Gui;
using KellermanSoftware.NetCodeGenerator.Logic.Models;
using KellermanSoftware.NetCodeGenerator.Logic.Presenters;
using KellermanSoftware.NetCodeGenerator.Logic.Views;
using KellermanSoftware.NetCodeGenerator.Properties;

namespace KellermanSoftware.NetCodeGenerator
{
    public class frmFillFromCode : KryptonForm, IFillFromCodeView
    {
        /// <summary>
        /// Built with this form as its view, so ParseCode and the detection calls read the live
        /// editor text.
        /// </summary>
        readonly FillFromCodePresenter _presenter;
        /// <summary>
        /// Snapshot of the editor text at the last detection; while it is empty the 500 ms throttle
        /// is bypassed, so the first typed text is detected at once.
        /// </summary>
        private string _lastText = string.Empty;
        private string _filePath = string.Empty;
        private readonly CodeStyleLogic _codeStyleLogic = new CodeStyleLogic();
        /// <summary>
        /// Time of the last detection or file open. An edit 200 ms later is skipped, and one 600 ms
        /// later runs detection.
        /// </summary>
        private DateTime _lastUpdate = DateTime.Now;
        /// <summary>
        /// Extension whose styles are applied. It starts as ".txt" to match the constructor's
        /// styling, so nothing is restyled until detection returns a different extension.
        /// </summary>
        private string _lastExtension = ".txt";


        public CodeGenProject Project { get; set; }

        public frmFillFromCode()
        {
            InitializeComponent();
            // ApplyStyles is given a file name and the styles follow its extension, so "test.txt"
            // sets .txt styling before any detection.
            _codeStyleLogic.ApplyStyles(txtFile, "test.txt");
            _presenter = new FillFromCodePresenter(this);
        }

        public string Code => txtFile.Text;

        public string RootEntity => txtRootEntityName.Text;

        private void btnParse_Click(object sender, EventArgs e)
        {
            try
            {
                var p = _presenter.ParseCode();

                //Reset
                epValidation.SetError(txtRootEntityName, "");

                if (p.Entities.Count == 0)
                {
                    GuiUtility.MessageBoxExclamation("Could not parse code. It must be valid format.", "Could not parse");
                    return;
                }

                if (!string.IsNullOrEmpty(txtRootEntityName.Text))
                {
                    // Only entities left with the placeholder name "Unknown" take the typed root
                    // name; named entities keep theirs.
                    foreach (var bo in p.Entities.Where(bo => bo.Name == "Unknown"))
                    {
                        bo.Name = txtRootEntityName.Text;
                    }
                }

                else
                {
                    //Check that an entity name doesn't exist
                    if (p.Entities.Any(o => o.Name == "Unknown")) 
                    {
                        // The form stays open, so the user can enter a name and press Parse again.
                        epValidation.SetError(txtRootEntityName, "Enter a root Class/Entity name");
                        return;
                    }

                    //Otherwise continue
                }

                //Add the parsed code to the entities
                Project.Entities.AddRange(p.Entities);

                //Done
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void txtFile_TextChanged(object sender, EventArgs e)
        {
            UpdateDetection();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            // Clearing the path makes the next Save ask for a location instead of overwriting the
            // last opened file.
            _filePath = string.Empty;
            txtFile.Text = string.Empty;
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            try
            {
                var p = _presenter.GetValidExtensions();
                // Joined with ';' so the dialog treats all extensions as one filter group, shown
                // in the label and used as the pattern.
                var actual = string.Join(";", p);

                dlgOpenFile.Filter = $"Supported Files ({actual})|{actual}";
                dlgOpenFile.Title = "Open File";

                if (dlgOpenFile.ShowDialog(this) == DialogResult.OK)
                {
                    _filePath = dlgOpenFile.FileName;
                    // Setting Text raises the editor's change events and runs detection; the lines
                    // below then override it with the real file's extension and name.
                    txtFile.Text = File.ReadAllText(_filePath);
                    // Resetting the timer keeps edits in the next 500 ms from redoing detection
                    // over the file-based styling.
                    _lastUpdate = DateTime.Now;

                    string extension = Path.GetExtension(_filePath);
                    _lastExtension = extension;

                    _codeStyleLogic.ApplyStyles(txtFile, Path.GetFileName(_filePath));
                    lblDetected.Text = $"Detected: {_presenter.GetParserName()}";
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(_filePath))
                {
                    // A known path is overwritten without any prompt.
                    File.WriteAllText(_filePath, txtFile.Text);
                }
                else
                {
                    dlgSaveFile.AddExtension = true;
                    // The default extension comes from the parser the presenter currently detects.
                    dlgSaveFile.DefaultExt = _presenter.GetParseExtension();
                    dlgSaveFile.OverwritePrompt = true;

                    var p = _presenter.GetValidExtensions();
                    var actual = string.Join(";", p);

                    dlgSaveFile.Filter = $"Supported Files ({actual})|{actual}";
                    dlgSaveFile.Title = "Save File";

                    if (dlgSaveFile.ShowDialog(this) == DialogResult.OK)
                    {
                        // Remembered so later saves write straight to this file.
                        _filePath = dlgSaveFile.FileName;
                        File.WriteAllText(_filePath, txtFile.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        private void txtFile_Insert(object sender, ScintillaNET.ModificationEventArgs e)
        {
            UpdateDetection();
        }

        private void UpdateDetection()
        {
            try
            {
                var diff = DateTime.Now - _lastUpdate;

                // Skips detection for edits within 500 ms of the last one unless no text was
                // captured yet.
                if (_lastText.Length == 0 || diff.TotalMilliseconds > 500)
                {
                    _lastText = txtFile.Text;
                    _lastUpdate = DateTime.Now;

                    var e = _presenter.GetParseExtension();

                    // Restyling and relabelling happen only when the detected extension changes,
                    // not on every edit.
                    if (e != _lastExtension)
                    {
                        _lastExtension = e;

                        // A dummy file name is built so ApplyStyles can choose styles from the
                        // extension alone.
                        _codeStyleLogic.ApplyStyles(txtFile, "test" + e);
                        lblDetected.Text = $"Detected: {_presenter.GetParserName()}";
                    }
                }
            }
            catch (Exception ex)
            {
                GuiException.HandleException(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns the ErrorProvider, so disposing it releases that as well.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the top prompt panel, the code panel with toolbar and editor, and the bottom
        /// button bar. It also wires each click and editor event to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmFillFromCode));
            this.pnlButtons = new KryptonPanel();
            this.lblDetected = new KryptonLabel();
            this.btnCancel = new KryptonButton();
            this.btnParse = new KryptonButton();
            this.pnlTop = new KryptonPanel();
            this.txtRootEntityName = new KryptonTextBox();
            this.kryptonLabel2 = new KryptonLabel();
            this.kryptonLabel1 = new KryptonLabel();
            this.pnlCode = new KryptonPanel();
            this.grpCode = new KryptonGroupBox();
            this.txtFile = new ScintillaNET.Scintilla();
            this.pnlToolbar = new KryptonPanel();
            this.fileToolstrip = new ToolStrip();
            this.btnNew = new ToolStripButton();
            this.btnOpen = new ToolStripButton();
            this.btnSave = new ToolStripButton();
            this.dlgSaveFile = new SaveFileDialog();
            this.dlgOpenFile = new OpenFileDialog();
            this.epValidation = new ErrorProvider(this.components);
            ((ISupportInitialize)(this.pnlButtons)).BeginInit();
            this.pnlButtons.SuspendLayout();
            ((ISupportInitialize)(this.pnlTop)).BeginInit();
            this.pnlTop.SuspendLayout();
            ((ISupportInitialize)(this.pnlCode)).BeginInit();
            this.pnlCode.SuspendLayout();
            ((ISupportInitialize)(this.grpCode)).BeginInit();
            ((ISupportInitialize)(this.grpCode.Panel)).BeginInit();
            this.grpCode.Panel.SuspendLayout();
            this.grpCode.SuspendLayout();
            ((ISupportInitialize)(this.pnlToolbar)).BeginInit();
            this.pnlToolbar.SuspendLayout();
            this.fileToolstrip.SuspendLayout();
            ((ISupportInitialize)(this.epValidation)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.lblDetected);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Controls.Add(this.btnParse);
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Location = new Point(0, 680);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new Size(1008, 49);
            this.pnlButtons.TabIndex = 0;
            // 
            // lblDetected
            // 
            this.lblDetected.Location = new Point(259, 18);
            this.lblDetected.Margin = new Padding(2);
            this.lblDetected.Name = "lblDetected";
            this.lblDetected.Size = new Size(89, 20);
            this.lblDetected.TabIndex = 2;
            this.lblDetected.Values.Text = "Detected: Text";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(108, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(90, 31);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Values.Image = Resources.Exit16x16;
            this.btnCancel.Values.Text = "Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnParse
            // 
            this.btnParse.Location = new Point(12, 6);
            this.btnParse.Name = "btnParse";
            this.btnParse.Size = new Size(90, 31);
            this.btnParse.TabIndex = 0;
            this.btnParse.Values.Image = Resources.button_ok;
            this.btnParse.Values.Text = "Parse";
            this.btnParse.Click += new EventHandler(this.btnParse_Click);
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.txtRootEntityName);
            this.pnlTop.Controls.Add(this.kryptonLabel2);
            this.pnlTop.Controls.Add(this.kryptonLabel1);
            this.pnlTop.Dock = DockStyle.Top;
            this.pnlTop.Location = new Point(0, 0);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new Size(1008, 100);
            this.pnlTop.TabIndex = 1;
            // 
            // txtRootEntityName
            // 
            this.txtRootEntityName.Location = new Point(124, 65);
            this.txtRootEntityName.Margin = new Padding(2);
            this.txtRootEntityName.Name = "txtRootEntityName";
            this.txtRootEntityName.Size = new Size(189, 23);
            this.txtRootEntityName.TabIndex = 2;
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new Point(21, 67);
            this.kryptonLabel2.Margin = new Padding(2);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new Size(107, 20);
            this.kryptonLabel2.TabIndex = 1;
            this.kryptonLabel2.Values.Text = "Root Entity Name";
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Location = new Point(21, 22);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new Size(531, 20);
            this.kryptonLabel1.TabIndex = 0;
            this.kryptonLabel1.Values.Text = "Type a simple list of ClassName.PropertyName or paste in C#, VB.NET, TypeScript, JSON or CSV.";
            // 
            // pnlCode
            // 
            this.pnlCode.Controls.Add(this.grpCode);
            this.pnlCode.Dock = DockStyle.Fill;
            this.pnlCode.Location = new Point(0, 100);
            this.pnlCode.Name = "pnlCode";
            this.pnlCode.Padding = new Padding(10);
            this.pnlCode.Size = new Size(1008, 580);
            this.pnlCode.TabIndex = 2;
            // 
            // grpCode
            // 
            this.grpCode.Dock = DockStyle.Fill;
            this.grpCode.Location = new Point(10, 10);
            this.grpCode.Name = "grpCode";
            this.grpCode.Panel.Controls.Add(this.txtFile);
            this.grpCode.Panel.Controls.Add(this.pnlToolbar);
            this.grpCode.Panel.Padding = new Padding(10);
            this.grpCode.Size = new Size(988, 560);
            this.grpCode.TabIndex = 0;
            this.grpCode.Values.Heading = "Code";
            // 
            // txtFile
            // 
            this.txtFile.Dock = DockStyle.Fill;
            this.txtFile.Location = new Point(10, 37);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new Size(964, 489);
            this.txtFile.TabIndex = 3;
            this.txtFile.Insert += new EventHandler<ScintillaNET.ModificationEventArgs>(this.txtFile_Insert);
            this.txtFile.TextChanged += new EventHandler(this.txtFile_TextChanged);
            // 
            // pnlToolbar
            // 
            this.pnlToolbar.Controls.Add(this.fileToolstrip);
            this.pnlToolbar.Dock = DockStyle.Top;
            this.pnlToolbar.Location = new Point(10, 10);
            this.pnlToolbar.Name = "pnlToolbar";
            this.pnlToolbar.Size = new Size(964, 27);
            this.pnlToolbar.TabIndex = 2;
            // 
            // fileToolstrip
            // 
            this.fileToolstrip.Font = new Font("Segoe UI", 9F);
            this.fileToolstrip.Items.AddRange(new ToolStripItem[] {
            this.btnNew,
            this.btnOpen,
            this.btnSave});
            this.fileToolstrip.Location = new Point(0, 0);
            this.fileToolstrip.Name = "fileToolstrip";
            this.fileToolstrip.Size = new Size(964, 25);
            this.fileToolstrip.TabIndex = 2;
            this.fileToolstrip.Text = "toolStrip1";
            // 
            // btnNew
            // 
            this.btnNew.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnNew.Image = Resources.document_plain_new;
            this.btnNew.ImageTransparentColor = Color.Magenta;
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new Size(23, 22);
            this.btnNew.Text = "toolStripButton1";
            this.btnNew.Click += new EventHandler(this.btnNew_Click);
            // 
            // btnOpen
            // 
            this.btnOpen.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnOpen.Image = Resources.folder_document;
            this.btnOpen.ImageTransparentColor = Color.Magenta;
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new Size(23, 22);
            this.btnOpen.Text = "toolStripButton2";
            this.btnOpen.Click += new EventHandler(this.btnOpen_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = Resources.floppy_disk_blue;
            this.btnSave.ImageTransparentColor = Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(23, 22);
            this.btnSave.Text = "toolStripButton3";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // dlgOpenFile
            // 
            this.dlgOpenFile.FileName = "openFileDialog1";
            // 
            // epValidation
            // 
            this.epValidation.ContainerControl = this;
            // 
            // frmFillFromCode
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1008, 729);
            this.Controls.Add(this.pnlCode);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.pnlButtons);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmFillFromCode";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Parse Code";
            ((ISupportInitialize)(this.pnlButtons)).EndInit();
            this.pnlButtons.ResumeLayout(false);
            this.pnlButtons.PerformLayout();
            ((ISupportInitialize)(this.pnlTop)).EndInit();
            this.pnlTop.ResumeLayout(false);
            this.pnlTop.PerformLayout();
            ((ISupportInitialize)(this.pnlCode)).EndInit();
            this.pnlCode.ResumeLayout(false);
            ((ISupportInitialize)(this.grpCode.Panel)).EndInit();
            this.grpCode.Panel.ResumeLayout(false);
            ((ISupportInitialize)(this.grpCode)).EndInit();
            this.grpCode.ResumeLayout(false);
            ((ISupportInitialize)(this.pnlToolbar)).EndInit();
            this.pnlToolbar.ResumeLayout(false);
            this.pnlToolbar.PerformLayout();
            this.fileToolstrip.ResumeLayout(false);
            this.fileToolstrip.PerformLayout();
            ((ISupportInitialize)(this.epValidation)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Container that the ErrorProvider is created into; released in Dispose.
        /// </summary>
        private IContainer components;
        private KryptonPanel pnlButtons;
        private KryptonPanel pnlTop;
        private KryptonPanel pnlCode;
        private KryptonButton btnCancel;
        private KryptonButton btnParse;
        private KryptonLabel kryptonLabel1;
        private KryptonGroupBox grpCode;
        private KryptonTextBox txtRootEntityName;
        private KryptonLabel kryptonLabel2;
        private KryptonLabel lblDetected;
        private ScintillaNET.Scintilla txtFile;
        private KryptonPanel pnlToolbar;
        private ToolStrip fileToolstrip;
        private ToolStripButton btnNew;
        private ToolStripButton btnOpen;
        private ToolStripButton btnSave;
        private SaveFileDialog dlgSaveFile;
        private OpenFileDialog dlgOpenFile;
        private ErrorProvider epValidation;
    }
}
