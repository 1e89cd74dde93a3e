/*
 * Edits the whole list of groups in a grid and writes every change in one call. LoadDataAsync
 * fetches the groups, binds them as a BindingList, empties the deleted list and puts a manager
 * lookup on the ManagerId column. A cell edit flags its row as modified, and a deleted row goes to
 * ValidationHelper along with _deletedGroups. Saving, by button or F2, commits the open cell,
 * flags the deleted rows, sends the bound and deleted rows together and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;

namespace BralaNex
{
    public class EditGroups : VentsimNotesForm
    {
        private readonly List<GroupDataModel> _userGroupPermissions;

        /// <summary>
        /// Rows deleted in the grid, stored as deleted on Save.
        /// </summary>
        private readonly List<GroupDataModel> _deletedGroups = new List<GroupDataModel>();

        /// <summary>
        /// InitialiseControls must run after InitializeComponent, because it configures _gridView,
        /// which is created there.
        /// </summary>
        public EditGroups()
        {
            InitializeComponent();
            InitialiseControls();
        }

        public EditGroups(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups) :
            base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
            InitialiseControls();
        }

        private void InitialiseControls()
        {
            // The grid stays unbound until LoadDataAsync supplies the groups.
            _gridControl.DataSource = null;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.CellFocus;

            // The new-item row at the bottom gets focus when it is added, so typing goes straight
            // into it.
            _gridView.OptionsNavigation.AutoFocusNewRow = true;
            _gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            _gridView.OptionsSelection.EnableAppearanceFocusedRow = false;
            _gridView.OptionsSelection.EnableAppearanceFocusedCell = false;

            // Every row passes validation, and Ignore suppresses any row-error message, so leaving
            // a row is never blocked.
            _gridView.ValidateRow += (s, e) => { e.Valid = true; };
            _gridView.InvalidRowException += (s, e) => { e.ExceptionMode = ExceptionMode.Ignore; };
            _gridView.InitNewRow += OnInitNewRow;
            // An edited group is saved as modified
            _gridView.CellValueChanged += (s, e) => { if (_gridView.GetRow(e.RowHandle) is GroupDataModel group) group.IsModified = true; };
            _gridView.KeyDown += GridView_KeyDown;
            // Removing a row from the BindingList drops it from what Save sends, so deletions are
            // handed on with _deletedGroups.
            _gridView.RowDeleting += _gridView_RowDeleting;
        }

        /// <summary>
        /// The data source must be bound before Columns["ManagerId"] exists, so the lookup editor is
        /// attached only after binding.
        /// </summary>
        protected override async Task LoadDataAsync()
        {
            // Read again, so the rows edited here are not the ones kept for the lookups
            var groups = await DataAccess.GetAllGroups(true);
            var dataSource = new BindingList<GroupDataModel>(groups);
            // Emptied on each load, so deletions noted against earlier rows are not written with
            // the new set.
            _deletedGroups.Clear();
            _gridControl.DataSource = dataSource;
            SetFormatting();
            // The bound type must have a ManagerId property; otherwise this column is null and the
            // assignment below throws.
            var managerIdColumn = _gridView.Columns["ManagerId"];

            // The lookup shows the manager's name instead of the raw ManagerId
            var managerLookup = await Lookups.GetManagersLookupEditor();
            managerIdColumn.ColumnEdit = managerLookup;
            managerLookup.ImmediatePopup = true;
            managerLookup.BestFitWidth = 0;
            // Recreates any open cell editor, so the lookup applies at once to a cell already
            // being edited.
            _gridView.RefreshEditor(true);
        }

        private void OnInitNewRow(object sender, InitNewRowEventArgs e)
        {
            var row = (GroupDataModel)_gridView.GetRow(e.RowHandle);
            // With RowCount 3, the values come from row handle 1. With RowCount 0 or 1, nothing is
            // copied and ManagerId is left as it is.
            var previousRow = _gridView.RowCount > 1
                ? (GroupDataModel)_gridView.GetRow(_gridView.RowCount - 2)
                : null;
            if (previousRow is null)
                return;
            // Only the shown columns are copied: the hidden ones hold the row's key and state
            foreach (GridColumn column in _gridView.VisibleColumns)
            {
                // Values are read by handle RowCount - 2, the row tested above, not through the
                // previousRow object.
                _gridView.SetRowCellValue(e.RowHandle, column,
                    _gridView.GetRowCellValue(_gridView.RowCount - 2, column));
            }

            // Copied values are kept except the manager, which is reset so each new row needs
            // its own choice.
            row.ManagerId = Guid.Empty;
        }

        private async void SaveButton_Click(object sender, EventArgs e)
        {
            // If validation of the focused control fails, nothing is written and the form stays
            // open.
            if (this.Validate())
            {
                // Moves a value still in the cell editor into its row; without this, the last
                // typed value would be missing from the list sent.
                _gridView.CloseEditor();
                var data = _gridControl.DataSource as BindingList<GroupDataModel>;
                // The new, edited and deleted rows are written; the form closes only after the
                // write finishes.
                _deletedGroups.ForEach(g => g.IsDeleted = true);
                // Bound rows come first, then the deleted ones: 3 bound and 1 deleted give a list
                // of 4. If the write throws, the lines below are skipped.
                await DataAccess.ProcessChangesAsync(data!.Concat(_deletedGroups).ToList());
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Closes without writing, so edits, new rows and _deletedGroups are dropped and
        /// DialogResult is not set to OK.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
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
            components = new System.ComponentModel.Container();
            _gridControl = new DevExpress.XtraGrid.GridControl();
            _gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            _saveButton = new DevExpress.XtraEditors.SimpleButton();
            _cancelButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)_gridControl).BeginInit();
            ((System.ComponentModel.ISupportInitialize)_gridView).BeginInit();
            SuspendLayout();
            // 
            // _gridControl
            // 
            _gridControl.EmbeddedNavigator.AccessibleDescription =
                "For searching, rechecking, for sorting and for filtering (with fixed filters)" + " the entire list of" +
                " Known Users Groups";
            _gridControl.EmbeddedNavigator.AccessibleDescription =
                "For searching, rechecking, for sorting and for filtering (with fixed filters) the" + " entire set of " +
                "Known Groups";
            _gridControl.EmbeddedNavigator.Buttons.Append.Hint = "Add new Groups";
            _gridControl.EmbeddedNavigator.Buttons.CancelEdit.Hint = "Cancel changes in the current Groups";
            _gridControl.EmbeddedNavigator.Buttons.Edit.Hint = "Edit the current Groups";
            _gridControl.EmbeddedNavigator.Buttons.EndEdit.Hint = "Confirm changes in the current Groups";
            _gridControl.EmbeddedNavigator.Buttons.First.Hint =
                "Go to the first" + "   Groups in the set of Active Group Column Positions";
            _gridControl.EmbeddedNavigator.Buttons.Last.Hint =
                "Go to the last" + " Groups in the set of Active Group Column Positions";
            _gridControl.EmbeddedNavigator.Buttons.Next.Hint =
                "Go to the next" + " Groups (1) in the set of Active Group Colum" + "n Positions";
            _gridControl.EmbeddedNavigator.Buttons.Next.Visible = false;
            _gridControl.EmbeddedNavigator.Buttons.NextPage.Hint =
                "Go to the next p" + "age of Groups (1) in the set of Active Group Column Positions";
            _gridControl.EmbeddedNavigator.Buttons.NextPage.Visible = false;
            _gridControl.EmbeddedNavigator.Buttons.Prev.Hint =
                "Go to the previous Grou" + "ps (1) in the set of Active Group Column Positions";
            _gridControl.EmbeddedNavigator.Buttons.Prev.Visible = false;
            _gridControl.EmbeddedNavigator.Buttons.PrevPage.Hint =
                "Go to the previous page of" + " Groups (1) in the set of Active Group Column Positions";
            _gridControl.EmbeddedNavigator.Buttons.PrevPage.Visible = false;
            _gridControl.EmbeddedNavigator.Buttons.Append.Hint = "Add new Group containing Group " + "Position default values";
            _gridControl.EmbeddedNavigator.Buttons.CancelEdit.Hint = "Cancel changes in " + "the current Known User Ga's Quantity and Flow Rate";
            _gridControl.EmbeddedNavigator.Buttons.Edit.Hint = "Edit the current Kno" + "wn User Ga's  Quantity and Quality Flow Data";
            _gridControl.EmbeddedNavigator.Buttons.EndEdit.Hint = "Confirm changes in the" + " current Known User Ga's Quantity and Flow Rate";
            _gridControl.EmbeddedNavigator.Buttons.First.Hint = "Go to the first Known Users Ga's Quantity and" + " Quality Flows in the set of Active Users Gas Records";
            _gridControl.EmbeddedNavigator.Buttons.Last.Hint = "Go to the last Known Use" + "rs Known Ga's Quantity and Quality Flows in the set of Active" + " Users Ga Records";
            _gridControl.EmbeddedNavigator.Buttons.Next.Visible = false;
            _gridControl.EmbeddedNavigator.Buttons.NextPage.Visible = false;
            _gridControl.EmbeddedNavigator.Buttons.Prev.Visible = false;
            _gridControl.EmbeddedNavigator.Buttons.PrevPage.Visible = false;
            _gridControl.EmbeddedNavigator.Buttons.Remove.Hint = "User Ga's's Quantity and Quality Flows Current Te" + "mperature Position";
            _gridControl.EmbeddedNavigator.TextStringFormat = "Element {0} of {1}";
            _gridControl.Location = new System.Drawing.Point(0, 0);
            _gridControl.MainView = _gridView;
            _gridControl.Name = "_gridControl";
            _gridControl.Size = new System.Drawing.Size(915, 489);
            _gridControl.TabIndex = 0;
            _gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { _gridView });
            // 
            // _gridView
            // 
            _gridView.Appearance.HeaderPanel.Options.UseTextOptions = true;
            _gridView.Appearance.HeaderPanel.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            _gridView.AppearancePrint.HeaderPanel.Options.UseTextOptions = true;
            _gridView.AppearancePrint.HeaderPanel.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            _gridView.GridControl = _gridControl;
            _gridView.Name = "_gridView";
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowGroupPanel = false;
            // 
            // _saveButton
            // 
            _saveButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            _saveButton.Location = new System.Drawing.Point(233, 495);
            _saveButton.Name = "_saveButton";
            _saveButton.Size = new System.Drawing.Size(130, 30);
            _saveButton.TabIndex = 2;
            _saveButton.Text = "&Save";
            _saveButton.Click += SaveButton_Click;
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            _cancelButton.Location = new System.Drawing.Point(553, 495);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new System.Drawing.Size(130, 30);
            _cancelButton.TabIndex = 3;
            _cancelButton.Text = "&Cancel";
            _cancelButton.Click += CancelButton_Click;
            // 
            // EditGroups
            // 
            AccessibleDescription = "Known User Gas Records";
            AccessibleName = "Known User Gas Records";
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            ClientSize = new System.Drawing.Size(915, 535);
            Controls.Add(_cancelButton);
            Controls.Add(_saveButton);
            Controls.Add(_gridControl);
            Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            MaximizeBox = true;
            MinimizeBox = false;
            Name = "EditGroups";
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Known Users Gas Records Assignments";
            ((System.ComponentModel.ISupportInitialize)_gridControl).EndInit();
            ((System.ComponentModel.ISupportInitialize)_gridView).EndInit();
            ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl _gridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView _gridView;
        private DevExpress.XtraEditors.SimpleButton _saveButton;
        private DevExpress.XtraEditors.SimpleButton _cancelButton;

        private void GridView_KeyDown(object sender, KeyEventArgs e)
        {
            // F2 takes the same path as the Save button, including Validate. Escape closes like
            // Cancel and writes nothing.
            switch (e.KeyCode)
            {
                case Keys.F2:
                    SaveButton_Click(sender, e);
                    break;
                case Keys.Escape:
                    Close();
                    break;
            }
        }

        private void _gridView_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            // The list passed in is the one SaveButton_Click flags as deleted and writes together
            // with the bound rows.
            ValidationHelper.Grid_RowDeleting(sender, e, _deletedGroups);
        }
    }
}
