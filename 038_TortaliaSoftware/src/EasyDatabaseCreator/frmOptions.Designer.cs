namespace TortaliaSoftware.EasyDatabaseCreator
{
    partial class frmOptions
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.chkPluralTableNames = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cboTableNamingConvention = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.cboColumnNamingConvention = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.txtPrimaryKeyConvention = new ComponentFactory.Krypton.Toolkit.KryptonTextBox();
            this.kryptonLabel1 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel2 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel3 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cboPrimaryKeyType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel4 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.chkAutomaticallyCreatePrimaryKey = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.chkAutomaticallyCreateForeignKey = new ComponentFactory.Krypton.Toolkit.KryptonCheckBox();
            this.cboDefaultUpdateForeignKeyAction = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.kryptonLabel5 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.kryptonLabel6 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cboDefaultDeleteForeignKeyAction = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            this.btnOK = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.btnCancel = new ComponentFactory.Krypton.Toolkit.KryptonButton();
            this.kryptonLabel7 = new ComponentFactory.Krypton.Toolkit.KryptonLabel();
            this.cboPrimaryKeyDatabaseType = new ComponentFactory.Krypton.Toolkit.KryptonComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.cboTableNamingConvention)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboColumnNamingConvention)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboPrimaryKeyType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboDefaultUpdateForeignKeyAction)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboDefaultDeleteForeignKeyAction)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboPrimaryKeyDatabaseType)).BeginInit();
            this.SuspendLayout();
            // 
            // chkPluralTableNames
            // 
            this.chkPluralTableNames.Location = new System.Drawing.Point(218, 39);
            this.chkPluralTableNames.Name = "chkPluralTableNames";
            this.chkPluralTableNames.Size = new System.Drawing.Size(128, 20);
            this.chkPluralTableNames.TabIndex = 0;
            this.chkPluralTableNames.Values.Text = "Plural Table Names";
            this.chkPluralTableNames.CheckedChanged += new System.EventHandler(this.chkPluralTableNames_CheckedChanged);
            // 
            // cboTableNamingConvention
            // 
            this.cboTableNamingConvention.DropDownWidth = 273;
            this.cboTableNamingConvention.Location = new System.Drawing.Point(217, 12);
            this.cboTableNamingConvention.Name = "cboTableNamingConvention";
            this.cboTableNamingConvention.Size = new System.Drawing.Size(273, 21);
            this.cboTableNamingConvention.TabIndex = 1;
            this.cboTableNamingConvention.SelectedIndexChanged += new System.EventHandler(this.cboTableNamingConvention_SelectedIndexChanged);
            // 
            // cboColumnNamingConvention
            // 
            this.cboColumnNamingConvention.DropDownWidth = 121;
            this.cboColumnNamingConvention.Location = new System.Drawing.Point(217, 65);
            this.cboColumnNamingConvention.Name = "cboColumnNamingConvention";
            this.cboColumnNamingConvention.Size = new System.Drawing.Size(273, 21);
            this.cboColumnNamingConvention.TabIndex = 2;
            this.cboColumnNamingConvention.SelectedIndexChanged += new System.EventHandler(this.cboColumnNamingConvention_SelectedIndexChanged);
            // 
            // txtPrimaryKeyConvention
            // 
            this.txtPrimaryKeyConvention.Location = new System.Drawing.Point(217, 93);
            this.txtPrimaryKeyConvention.Name = "txtPrimaryKeyConvention";
            this.txtPrimaryKeyConvention.Size = new System.Drawing.Size(273, 20);
            this.txtPrimaryKeyConvention.TabIndex = 3;
            this.txtPrimaryKeyConvention.TextChanged += new System.EventHandler(this.txtPrimaryKeyConvention_TextChanged);
            // 
            // kryptonLabel1
            // 
            this.kryptonLabel1.Location = new System.Drawing.Point(12, 13);
            this.kryptonLabel1.Name = "kryptonLabel1";
            this.kryptonLabel1.Size = new System.Drawing.Size(153, 20);
            this.kryptonLabel1.TabIndex = 4;
            this.kryptonLabel1.Values.Text = "Table Naming Convention";
            // 
            // kryptonLabel2
            // 
            this.kryptonLabel2.Location = new System.Drawing.Point(12, 66);
            this.kryptonLabel2.Name = "kryptonLabel2";
            this.kryptonLabel2.Size = new System.Drawing.Size(166, 20);
            this.kryptonLabel2.TabIndex = 5;
            this.kryptonLabel2.Values.Text = "Column Naming Convention";
            // 
            // kryptonLabel3
            // 
            this.kryptonLabel3.Location = new System.Drawing.Point(12, 93);
            this.kryptonLabel3.Name = "kryptonLabel3";
            this.kryptonLabel3.Size = new System.Drawing.Size(141, 20);
            this.kryptonLabel3.TabIndex = 6;
            this.kryptonLabel3.Values.Text = "Primary Key Convention";
            // 
            // cboPrimaryKeyType
            // 
            this.cboPrimaryKeyType.DropDownWidth = 121;
            this.cboPrimaryKeyType.Location = new System.Drawing.Point(217, 119);
            this.cboPrimaryKeyType.Name = "cboPrimaryKeyType";
            this.cboPrimaryKeyType.Size = new System.Drawing.Size(273, 21);
            this.cboPrimaryKeyType.TabIndex = 7;
            this.cboPrimaryKeyType.SelectedIndexChanged += new System.EventHandler(this.cboPrimaryKeyType_SelectedIndexChanged);
            // 
            // kryptonLabel4
            // 
            this.kryptonLabel4.Location = new System.Drawing.Point(12, 120);
            this.kryptonLabel4.Name = "kryptonLabel4";
            this.kryptonLabel4.Size = new System.Drawing.Size(104, 20);
            this.kryptonLabel4.TabIndex = 8;
            this.kryptonLabel4.Values.Text = "Primary Key Type";
            // 
            // chkAutomaticallyCreatePrimaryKey
            // 
            this.chkAutomaticallyCreatePrimaryKey.Location = new System.Drawing.Point(217, 178);
            this.chkAutomaticallyCreatePrimaryKey.Name = "chkAutomaticallyCreatePrimaryKey";
            this.chkAutomaticallyCreatePrimaryKey.Size = new System.Drawing.Size(205, 20);
            this.chkAutomaticallyCreatePrimaryKey.TabIndex = 9;
            this.chkAutomaticallyCreatePrimaryKey.Values.Text = "Automatically Create Primary Key";
            this.chkAutomaticallyCreatePrimaryKey.CheckedChanged += new System.EventHandler(this.chkAutomaticallyCreatePrimaryKey_CheckedChanged);
            // 
            // chkAutomaticallyCreateForeignKey
            // 
            this.chkAutomaticallyCreateForeignKey.Location = new System.Drawing.Point(218, 204);
            this.chkAutomaticallyCreateForeignKey.Name = "chkAutomaticallyCreateForeignKey";
            this.chkAutomaticallyCreateForeignKey.Size = new System.Drawing.Size(204, 20);
            this.chkAutomaticallyCreateForeignKey.TabIndex = 10;
            this.chkAutomaticallyCreateForeignKey.Values.Text = "Automatically Create Foreign Key";
            this.chkAutomaticallyCreateForeignKey.CheckedChanged += new System.EventHandler(this.chkAutomaticallyCreateForeignKey_CheckedChanged);
            // 
            // cboDefaultUpdateForeignKeyAction
            // 
            this.cboDefaultUpdateForeignKeyAction.DropDownWidth = 121;
            this.cboDefaultUpdateForeignKeyAction.Location = new System.Drawing.Point(218, 230);
            this.cboDefaultUpdateForeignKeyAction.Name = "cboDefaultUpdateForeignKeyAction";
            this.cboDefaultUpdateForeignKeyAction.Size = new System.Drawing.Size(273, 21);
            this.cboDefaultUpdateForeignKeyAction.TabIndex = 11;
            this.cboDefaultUpdateForeignKeyAction.SelectedIndexChanged += new System.EventHandler(this.cboDefaultUpdateForeignKeyAction_SelectedIndexChanged);
            // 
            // kryptonLabel5
            // 
            this.kryptonLabel5.Location = new System.Drawing.Point(12, 231);
            this.kryptonLabel5.Name = "kryptonLabel5";
            this.kryptonLabel5.Size = new System.Drawing.Size(200, 20);
            this.kryptonLabel5.TabIndex = 12;
            this.kryptonLabel5.Values.Text = "Default Foreign Key Update Action";
            // 
            // kryptonLabel6
            // 
            this.kryptonLabel6.Location = new System.Drawing.Point(12, 257);
            this.kryptonLabel6.Name = "kryptonLabel6";
            this.kryptonLabel6.Size = new System.Drawing.Size(195, 20);
            this.kryptonLabel6.TabIndex = 13;
            this.kryptonLabel6.Values.Text = "Default Foreign Key Delete Action";
            // 
            // cboDefaultDeleteForeignKeyAction
            // 
            this.cboDefaultDeleteForeignKeyAction.DropDownWidth = 121;
            this.cboDefaultDeleteForeignKeyAction.Location = new System.Drawing.Point(218, 257);
            this.cboDefaultDeleteForeignKeyAction.Name = "cboDefaultDeleteForeignKeyAction";
            this.cboDefaultDeleteForeignKeyAction.Size = new System.Drawing.Size(273, 21);
            this.cboDefaultDeleteForeignKeyAction.TabIndex = 14;
            this.cboDefaultDeleteForeignKeyAction.SelectedIndexChanged += new System.EventHandler(this.cboDefaultDeleteForeignKeyAction_SelectedIndexChanged);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(218, 293);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 35);
            this.btnOK.TabIndex = 15;
            this.btnOK.Values.Image = global::TortaliaSoftware.EasyDatabaseCreator.Properties.Resources.button_ok;
            this.btnOK.Values.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(400, 293);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 35);
            this.btnCancel.TabIndex = 16;
            this.btnCancel.Values.Image = global::TortaliaSoftware.EasyDatabaseCreator.Properties.Resources.Exit16x16;
            this.btnCancel.Values.Text = "&Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // kryptonLabel7
            // 
            this.kryptonLabel7.Location = new System.Drawing.Point(12, 147);
            this.kryptonLabel7.Name = "kryptonLabel7";
            this.kryptonLabel7.Size = new System.Drawing.Size(159, 20);
            this.kryptonLabel7.TabIndex = 18;
            this.kryptonLabel7.Values.Text = "Primary Key Database Type";
            // 
            // cboPrimaryKeyDatabaseType
            // 
            this.cboPrimaryKeyDatabaseType.DropDownWidth = 121;
            this.cboPrimaryKeyDatabaseType.Location = new System.Drawing.Point(217, 146);
            this.cboPrimaryKeyDatabaseType.Name = "cboPrimaryKeyDatabaseType";
            this.cboPrimaryKeyDatabaseType.Size = new System.Drawing.Size(273, 21);
            this.cboPrimaryKeyDatabaseType.TabIndex = 17;
            this.cboPrimaryKeyDatabaseType.SelectedIndexChanged += new System.EventHandler(this.cboPrimaryKeyDatabaseType_SelectedIndexChanged);
            // 
            // frmOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(552, 340);
            this.Controls.Add(this.kryptonLabel7);
            this.Controls.Add(this.cboPrimaryKeyDatabaseType);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cboDefaultDeleteForeignKeyAction);
            this.Controls.Add(this.kryptonLabel6);
            this.Controls.Add(this.kryptonLabel5);
            this.Controls.Add(this.cboDefaultUpdateForeignKeyAction);
            this.Controls.Add(this.chkAutomaticallyCreateForeignKey);
            this.Controls.Add(this.chkAutomaticallyCreatePrimaryKey);
            this.Controls.Add(this.kryptonLabel4);
            this.Controls.Add(this.cboPrimaryKeyType);
            this.Controls.Add(this.kryptonLabel3);
            this.Controls.Add(this.kryptonLabel2);
            this.Controls.Add(this.kryptonLabel1);
            this.Controls.Add(this.txtPrimaryKeyConvention);
            this.Controls.Add(this.cboColumnNamingConvention);
            this.Controls.Add(this.cboTableNamingConvention);
            this.Controls.Add(this.chkPluralTableNames);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "frmOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.Load += new System.EventHandler(this.frmOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.cboTableNamingConvention)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboColumnNamingConvention)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboPrimaryKeyType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboDefaultUpdateForeignKeyAction)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboDefaultDeleteForeignKeyAction)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboPrimaryKeyDatabaseType)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion

        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkPluralTableNames;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboTableNamingConvention;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboColumnNamingConvention;
        private ComponentFactory.Krypton.Toolkit.KryptonTextBox txtPrimaryKeyConvention;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel1;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel2;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel3;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboPrimaryKeyType;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel4;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkAutomaticallyCreatePrimaryKey;
        private ComponentFactory.Krypton.Toolkit.KryptonCheckBox chkAutomaticallyCreateForeignKey;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboDefaultUpdateForeignKeyAction;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel5;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel6;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboDefaultDeleteForeignKeyAction;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnOK;
        private ComponentFactory.Krypton.Toolkit.KryptonButton btnCancel;
        private ComponentFactory.Krypton.Toolkit.KryptonLabel kryptonLabel7;
        private ComponentFactory.Krypton.Toolkit.KryptonComboBox cboPrimaryKeyDatabaseType;
    }
}
