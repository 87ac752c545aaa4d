/*
 * Edits the indexes of the view's selected table. On load it sorts that table's indexes by name
 * into a list box and builds a two-column grid. Choosing an index fills the name, where-clause and
 * unique editors and binds the grid to the index's columns. Handlers write each edit straight onto
 * the selected Index object and set the view's IsDirty flag. The _isLoading flag makes those
 * handlers ignore changes that the code itself makes while filling controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;
using Tortalia.EasyDatabaseCreatorLogic.Presenters;
using Tortalia.EasyDatabaseCreatorLogic.Views;
using TortaliaSoftware.Common;
using TortaliaSoftware.Common.Gui;
using TortaliaSoftware.ConnectionStringCreatorLogic;
using TortaliaSoftware.NetDataAccessLayer;

namespace TortaliaSoftware.EasyDatabaseCreator
{
    public partial class frmEditIndexes : KryptonForm
    {
        private IDatabaseCreatorView _view;
        private bool _isLoading;
        private DatabaseCreatorPresenter _presenter;
        private Index _selectedIndex;
        private List<Index> _indexes;

        private readonly BindingSource _bindingSource = new BindingSource();

        /// <summary>
        /// The setter selects the list entry whose text matches the index name, then refills the
        /// editors, so value must not be null. Changing lstIndexes.SelectedIndex raises
        /// SelectedIndexChanged, which calls this setter again with the same index; the nested call
        /// finds the selection unchanged, so it only reloads the editors.
        /// </summary>
        private Index SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                lstIndexes.SelectedIndex = lstIndexes.FindStringExact(_selectedIndex.IndexName);
                LoadIndexData();
            }
        }

        public frmEditIndexes(DatabaseCreatorPresenter presenter, IDatabaseCreatorView view)
        {

            InitializeComponent();
            _presenter = presenter;
            _view = view;
        }

        private void lstIndexes_SelectedIndexChanged(object sender, EventArgs e)
        {
          
            // LoadList sets the selection to -1 while it rebuilds the list, so -1 is skipped. The
            // position maps into _indexes because both are sorted by index name.
            if (lstIndexes.SelectedIndex >= 0)
            {            
                SelectedIndex = _indexes[lstIndexes.SelectedIndex];    
            }
        }

        private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            _view.IsDirty = true;
        }

        private void grid_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            _view.IsDirty = true;

            // UserDeletingRow fires before the row is removed, so Count - 1 is the number of
            // columns left. For example, deleting one of two columns leaves 1, so IsColumnIndex
            // becomes true.
            if (_selectedIndex != null)
                _selectedIndex.IsColumnIndex = _selectedIndex.IndexColumns.Count - 1 == 1;
        }

        private void grid_RowLeave(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Rebinding the grid during loading can raise RowLeave, so those calls are
                // ignored.
                if (_isLoading)
                    return;

                // Committing the pending cell edit pushes the value into the bound IndexColumn
                // before the flag is worked out from the column count. IsColumnIndex is then true
                // only when exactly one column remains.
                grid.CommitEdit(DataGridViewDataErrorContexts.CurrentCellChange);

                //The grid does not properly trigger off string editing 
                _selectedIndex.IsColumnIndex = _selectedIndex.IndexColumns.Count == 1;
            }
            catch (Exception exception)
            {
                GuiException.HandleException(exception);
            }
        }

        private void frmEditIndexes_Load(object sender, EventArgs e)
        {
            try
            {
                _isLoading = true;
                // This ordering has to match the name ordering in LoadList, so that list positions
                // map onto this list.
                _indexes = _view.SelectedTable.Indexes.OrderBy(o => o.IndexName).ToList();

                SetupGrid();
                LoadList();
                _isLoading = false;

                // If the table has no indexes, First throws, and the exception is passed to
                // GuiException.HandleException.
                SelectedIndex = _indexes.First();
            }
            catch (Exception exception)
            {
                GuiException.HandleException(exception);
            }
        }

        private void chkIsUnique_CheckedChanged(object sender, EventArgs e)
        {
            if (_isLoading)
                return;

            if (_selectedIndex == null)
                return;

            _selectedIndex.IsUnique = chkIsUnique.Checked;
            _view.IsDirty = true;
        }

        private void txtWhereClause_TextChanged(object sender, EventArgs e)
        {
            if (_isLoading)
                return;

            if (_selectedIndex == null)
                return;

            _selectedIndex.WhereClause = txtWhereClause.Text;
            _view.IsDirty = true;
        }

        private void txtIndexName_Leave(object sender, EventArgs e)
        {
            try
            {
                if (_isLoading)
                    return;

                if (_selectedIndex == null)
                    return;

                if (_selectedIndex.IndexName != txtIndexName.Text)
                {
                    _view.IsDirty = true;
                    _selectedIndex.IndexName = txtIndexName.Text;

                    // The list is rebuilt under _isLoading because clearing and refilling it
                    // raises selection events. The renamed index is then found again by its new
                    // name, since its position may have moved.
                    _isLoading = true;
                    _indexes = _indexes.OrderBy(o => o.IndexName).ToList();
                    LoadList();
                    _isLoading = false;

                    SelectedIndex = _indexes.First(o => o.IndexName == txtIndexName.Text);
                }
            }
            catch (Exception exception)
            {
                GuiException.HandleException(exception);
            }
        }

        private void LoadIndexData()
        {
            // Setting the text and check box values below raises TextChanged and CheckedChanged.
            // The flag makes those handlers return without marking the view dirty.
            _isLoading = true;

            txtIndexName.Text = _selectedIndex.IndexName;
            txtWhereClause.Text = _selectedIndex.WhereClause;
            chkIsUnique.Checked = _selectedIndex.IsUnique;

            // BindingList wraps the index's own IndexColumns list, so rows added, edited or
            // deleted in the grid change that list directly.
            _bindingSource.DataSource = new BindingList<IndexColumn>(SelectedIndex.IndexColumns);
            grid.DataSource = _bindingSource;
            _isLoading = false;
        }

        private void LoadList()
        {
            // The selection is cleared before the items are, so the list raises a change to -1,
            // which the selection handler skips.
            lstIndexes.SelectedIndex = -1;
            lstIndexes.Items.Clear();
            lstIndexes.Items.AddRange(_indexes.Select(o => o.IndexName).OrderBy(o => o).ToArray());
        }

        private void SetupGrid()
        {
            // Automatic column generation is turned off, so only the two columns built below
            // appear. They bind by DataPropertyName to ColumnName and IsAscending.
            grid.AutoGenerateColumns = false;
            grid.AutoSize = true;
            grid.EditMode = DataGridViewEditMode.EditOnEnter;

            // Column choices are only fields that are not primary keys, have a database type, and
            // whose type the presenter lists as eligible. They are sorted by name and used both as
            // the drop-down items and as the autocomplete source.
            List<DbType> eligibleTypes = _presenter.TypesEligibleForPrimaryKey();

            //Column Name (exclude primary key columns)
            List<string> primaryfields = _view.SelectedTable.Fields.Where(o => o.IsPrimaryKey == false && o.DatabaseType.HasValue && eligibleTypes.Contains(o.DatabaseType.Value)).Select(o => o.ColumnName).OrderBy(o => o).ToList();
            KryptonDataGridViewComboBoxColumn colColumnNames = new KryptonDataGridViewComboBoxColumn();
            colColumnNames.Name = "columnColumnName";
            colColumnNames.HeaderText = "Column";
            colColumnNames.Items.AddRange(primaryfields.ToArray());
            colColumnNames.DataPropertyName = "ColumnName";
            colColumnNames.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            colColumnNames.AutoCompleteCustomSource.AddRange(primaryfields.ToArray());
            colColumnNames.AutoCompleteSource = AutoCompleteSource.CustomSource;
            grid.Columns.Add(colColumnNames);


            //Is Ascending
            KryptonDataGridViewCheckBoxColumn colIsAsc = new KryptonDataGridViewCheckBoxColumn();
            colIsAsc.Name = "columnIsAsc";
            colIsAsc.HeaderText = "Is Ascending";
            colIsAsc.DataPropertyName = "IsAscending";
            grid.Columns.Add(colIsAsc);

            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }
    }
}
