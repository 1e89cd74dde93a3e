/*
 * A dialog that lists respiratory protection records in a DevExpress grid, lets the user add, edit
 * and delete rows, and saves all the changes in one batch. LoadDataAsync fills _items from the
 * data access layer and binds the grid to it. Grid events mark new rows as offline entries and
 * edited rows as modified, and they pass deletions to ValidationHelper along with _deletedItems.
 * OK validates, then sends _items and the deleted rows together to ProcessChangesAsync. Cancel
 * closes the form without calling the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;
using Button = System.Windows.Forms.Button;

namespace BralaNex
{
    public class EditRespiratoryProtections : VentsimNotesForm
    {
        /// <summary>
        /// The grid's data source; a reload clears and refills the same list rather than replacing
        /// it.
        /// </summary>
        readonly List<RespiratoryProtectionDataModel> _items;
        /// <summary>
        /// Given to ValidationHelper.Grid_RowDeleting on each grid deletion; a save flags every
        /// entry IsDeleted and sends it with _items, and a successful save or a reload clears the
        /// list.
        /// </summary>
        readonly List<RespiratoryProtectionDataModel> _deletedItems = new List<RespiratoryProtectionDataModel>();
        private IContainer components;
        private DevExpress.XtraGrid.GridControl respiratorProtectionGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView respiratorDetailsGridView;
        private SimpleButton OkBtn;
        private SimpleButton CancelBtn;

        /// <summary>
        /// Builds its own NotesDataAccess and VentsimNoteLookups; the other constructor takes them
        /// from the caller.
        /// </summary>
        public EditRespiratoryProtections() : this(new NotesDataAccess(), new VentsimNoteLookups())
        {
        }

        public EditRespiratoryProtections(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups) : base(notesDataAccess, ventsimNoteLookups)
        {
            _items = new List<RespiratoryProtectionDataModel>();
            FormInit();
        }

        private void FormInit()
        {
            InitializeComponent();

            respiratorDetailsGridView.InitNewRow += RespiratoryDetailsGridView_InitNewRow;
            // Ignore suppresses the grid's built-in error dialog for invalid rows; the row stays
            // focused until the validation helper accepts it.
            respiratorDetailsGridView.InvalidRowException += delegate(object s, DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventArgs e) { e.ExceptionMode = ExceptionMode.Ignore; };
            respiratorDetailsGridView.ValidateRow += (s, e) =>
            {
                // Perform validation of row fields here.
                var current = e.Row as RespiratoryProtectionDataModel;
                var isValid = ValidationHelper.ValidateRequiredFields(current, out var errorText);
                e.ErrorText = errorText;
                e.Valid = isValid;
            };

            respiratorDetailsGridView.RowDeleting += RespiratoryDetailsGridView_RowDeleting;
            respiratorDetailsGridView.KeyDown += RespiratoryDetailsGridView_KeyDown;
            respiratorDetailsGridView.CellValueChanged += (s, e) =>
            {
                // Loaded rows are not tracked by their properties; an edited row is marked for the save.
                if (respiratorDetailsGridView.GetRow(e.RowHandle) is RespiratoryProtectionDataModel item)
                    item.IsModified = true;
            };
        }


        protected override async Task LoadDataAsync()
        {
            _items.Clear();
            _deletedItems.Clear();
            var protections = await DataAccess.GetAllRespiratoryProtections(true);
            _items.AddRange(protections);

            // The same list instance is assigned again, so clearing the source first makes the
            // grid rebind and show the reloaded rows.
            respiratorProtectionGridControl.DataSource = null;
            respiratorProtectionGridControl.DataSource = _items;
            // Called after the bind, once the grid holds the new source.
            SetFormatting();
        }


        private async Task<bool> SaveRespiratoryProtectionsAsync()
        {
            // A row with a required field left empty is refused, and nothing is saved.
            if (!ValidationHelper.RowValidation(_items))
            {
                ShowWarning("Every row needs its required fields filled in before it can be saved.");
                return false;
            }

            // Saves a copy of the list, so edits to _items made while the save is awaited do not
            // change the collection being saved; the deleted rows go with it, marked as deleted.
            _deletedItems.ForEach(item => item.IsDeleted = true);
            var items = new List<RespiratoryProtectionDataModel>(_items.Concat(_deletedItems));
            await DataAccess.ProcessChangesAsync(items);
            // Cleared only after ProcessChangesAsync returns, so if it throws, the deleted rows
            // stay and are sent again, already flagged, on the next OK.
            _deletedItems.Clear();
            return true;
        }


        private void RespiratoryDetailsGridView_InitNewRow(object sender, DevExpress.XtraGrid.Views.Grid.InitNewRowEventArgs e)
        {
            if (respiratorDetailsGridView.GetRow(e.RowHandle) is RespiratoryProtectionDataModel item)
            {
                // Only rows added through the grid get this flag; rows from LoadDataAsync keep
                // whatever the data access layer set.
                item.OfflineEntry = true;
            }
        }


        /// <summary>
        /// As an async void handler, this method catches its own exceptions, so a failed save shows
        /// an error instead of escaping to the UI thread.
        /// </summary>
        private async void OkBtn_Click(object sender, EventArgs e)
        {
            // Save the in-progress changes
            // The form closes only after the save completes; if the save throws or is refused, it
            // stays open.
            try
            {
                if (await SaveRespiratoryProtectionsAsync())
                    this.Close();
            }
            catch (Exception ex)
            {
                ShowError("The respiratory protections could not be saved: " + ex.Message, ex);
            }
        }


        private void CancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            respiratorProtectionGridControl = new DevExpress.XtraGrid.GridControl();
            respiratorDetailsGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            OkBtn = new SimpleButton();
            CancelBtn = new SimpleButton();

            ((ISupportInitialize) respiratorProtectionGridControl).BeginInit();
            ((ISupportInitialize) this.respiratorDetailsGridView).BeginInit();
            this.SuspendLayout();
            // 
            // respiratorProtectionGridControl
            // 
            this.respiratorProtectionGridControl.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.respiratorProtectionGridControl.EmbeddedNavigator.Buttons.Append.Visible = false;
            this.respiratorProtectionGridControl.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
            this.respiratorProtectionGridControl.EmbeddedNavigator.Buttons.Edit.Visible = false;
            this.respiratorProtectionGridControl.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
            this.respiratorProtectionGridControl.EmbeddedNavigator.Buttons.Remove.Visible = false;
            this.respiratorProtectionGridControl.EmbeddedNavigator.Buttons.NextPage.Visible = false;
            this.respiratorProtectionGridControl.EmbeddedNavigator.Buttons.PrevPage.Visible = false;
            this.respiratorProtectionGridControl.Location = new System.Drawing.Point(-1, 2);
            this.respiratorProtectionGridControl.MainView = this.respiratorDetailsGridView;
            this.respiratorProtectionGridControl.Name = "respiratorProtectionGridControl";
            this.respiratorProtectionGridControl.Size = new System.Drawing.Size(476, 146);
            this.respiratorProtectionGridControl.TabIndex = 0;
            this.respiratorProtectionGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.respiratorDetailsGridView});
            // 
            // respiratorDetailsGridView
            // 
            this.respiratorDetailsGridView.ColumnPanelRowHeight = 55;
            this.respiratorDetailsGridView.GridControl = this.respiratorProtectionGridControl;
            this.respiratorDetailsGridView.Name = "respiratorDetailsGridView";
            this.respiratorDetailsGridView.OptionsView.ColumnAutoWidth = false;
            this.respiratorDetailsGridView.OptionsView.ColumnHeaderAutoHeight = DevExpress.Utils.DefaultBoolean.True;
            this.respiratorDetailsGridView.OptionsView.ShowAutoFilterRow = true;
            this.respiratorDetailsGridView.OptionsView.ShowIndicator = false;
            this.respiratorDetailsGridView.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            // 
            // OkBtn
            // 
            OkBtn.Location = new System.Drawing.Point(248, 150);
            OkBtn.Name = "OkBtn";
            OkBtn.Size = new System.Drawing.Size(75, 23);
            OkBtn.TabIndex = 1;
            OkBtn.Text = "OK";
            OkBtn.Click += new System.EventHandler(OkBtn_Click);
            // 
            // CancelBtn
            // 
            CancelBtn.Location = new System.Drawing.Point(356, 150);
            CancelBtn.Name = "CancelBtn";
            CancelBtn.Size = new System.Drawing.Size(75, 23);
            CancelBtn.TabIndex = 2;
            CancelBtn.Text = "Cancel";
            CancelBtn.Click += new System.EventHandler(CancelBtn_Click);
            // 
            // EditRespiratoryProtections
            // 
            this.ClientSize = new System.Drawing.Size(474, 177);
            this.Controls.Add(CancelBtn);
            this.Controls.Add(OkBtn);
            this.Controls.Add(this.respiratorProtectionGridControl);
            this.Name = "EditRespiratoryProtections";
            this.Text = "Respirator Details";
            ((ISupportInitialize) respiratorProtectionGridControl).EndInit();
            ((ISupportInitialize) this.respiratorDetailsGridView).EndInit();
            this.ResumeLayout(false);
        }


        private void RespiratoryDetailsGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // The new item row and the auto filter row have negative handles, so the check limits
            // Delete to data rows. The IsEditing check leaves the key to an open cell editor.
            if (e.KeyCode == Keys.Delete && respiratorDetailsGridView.FocusedRowHandle >= 0 && !respiratorDetailsGridView.IsEditing)
            {
                respiratorDetailsGridView.DeleteSelectedRows();
                // Marks the key as handled so that no other handler acts on the same Delete press.
                e.Handled = true;
            }
        }


        private void RespiratoryDetailsGridView_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            // The deletion logic lives in the shared helper; this form only supplies its
            // _deletedItems list.
            ValidationHelper.Grid_RowDeleting(sender, e, _deletedItems);
        }
    }
}
