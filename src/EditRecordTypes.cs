/*
 * Shows all record types in an editable grid bound to a RecordTypeList, which exposes the model's
 * name and unit properties as writable so that a new row can be filled in. LoadDataAsync wires the
 * grid events, loads the unit lookup and the record types, then binds them, and Refresh runs it
 * again with a new list. A cell edit only flags its row as modified. Update passes the whole bound
 * list to ProcessChangesAsync. Delete saves one row with IsDeleted set and then removes it from
 * the list.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;
using MessageBox = DevExpress.XtraEditors.XtraMessageBox;

namespace BralaNex
{
    /// <summary>
    /// Window for editing record types in a grid, with a unit lookup, deletion of the focused
    /// row and saving all rows at once.
    /// </summary>
    public class EditRecordTypes : VentsimNotesForm
    {
        private readonly List<RecordTypeDataModel> recordTypeData;

        public EditRecordTypes()
        {
            InitializeComponent();
        }

        public EditRecordTypes(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
        }

        protected override async Task LoadDataAsync()
        {
            // ValidateRow always reports the row as valid and InvalidRowException is ignored, so
            // leaving a row never brings up the grid's error prompt. These handlers are added
            // again on each load, but each one sets the same value, so the repeats do not change
            // the outcome.
            gridView1.InvalidRowException += (s, e) => e.ExceptionMode = ExceptionMode.Ignore;
            gridView1.ValidateRow += (s, e) => e.Valid = true;
            // The names and unit are entered on a new row only; a stored row keeps them read-only.
            gridView1.ShowingEditor += (s, e) => e.Cancel = RecordTypeList.EnteredOnNewRows.Contains(gridView1.FocusedColumn?.FieldName)
                && gridView1.GetFocusedRow() is RecordTypeDataModel { IsNew: false };

            // The unit lookup is loaded before binding so it is ready to attach once the grid has
            // built its columns.
            var unitLookup = await Lookups.GetUnitsLookupEditor();

            // Wrapping the fetched records in RecordTypeList makes the grid read its columns
            // through the ITypedList, which lets the three entry fields be edited on a new row.
            // BindingList wraps the list it is given rather than copying it.
            var data = new RecordTypeList(await DataAccess.GetAllRecordTypes(true));
            gridControl1.DataSource = data;
            SetFormatting();

            var unitColumn = gridView1.Columns.ColumnByFieldName("UnitId");
            // When no UnitId column exists, the lookup is not attached and the raw id is shown.
            if (unitColumn != null)
                unitColumn.ColumnEdit = unitLookup;
        }

        /// <summary>
        /// The record types as the grid edits them: Short Name, Name and Unit, read-only on the
        /// model, can be written here so that a new row takes them.
        /// </summary>
        private class RecordTypeList : BindingList<RecordTypeDataModel>, ITypedList
        {
            /// <summary>
            /// ShowingEditor and GetItemProperties both read this array. A field added here becomes
            /// writable in the binding and stays locked in the editor on stored rows.
            /// </summary>
            internal static readonly string[] EnteredOnNewRows = { nameof(RecordTypeDataModel.ShortName), nameof(RecordTypeDataModel.Name), nameof(RecordTypeDataModel.UnitId) };

            public RecordTypeList(IList<RecordTypeDataModel> list) : base(list) { }

            public string GetListName(PropertyDescriptor[] listAccessors) => "";

            /// <summary>
            /// Returns every public property of the model. Each descriptor named in
            /// EnteredOnNewRows is replaced by a copy carrying ReadOnlyAttribute.No, and all others
            /// pass through unchanged. listAccessors is ignored, so the same set is returned at any
            /// level.
            /// </summary>
            public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) =>
                new PropertyDescriptorCollection(TypeDescriptor.GetProperties(typeof(RecordTypeDataModel)).Cast<PropertyDescriptor>()
                    .Select(p => EnteredOnNewRows.Contains(p.Name) ? TypeDescriptor.CreateProperty(typeof(RecordTypeDataModel), p, ReadOnlyAttribute.No) : p).ToArray());
        }

        private async void DeleteItemBtn_Click(object sender, EventArgs e)
        {
            // Unlike a row handle, the data source index stays valid under sorting or filtering.
            // It is negative when no data row is focused, and the bounds check turns that into no
            // action.
            var currentIndex = gridView1.GetFocusedDataSourceRowIndex();
            var recordTypes = (BindingList<RecordTypeDataModel>)gridControl1.DataSource;
            var row = recordTypes != null && currentIndex >= 0 && currentIndex < recordTypes.Count ? recordTypes[currentIndex] : null;
            if (row != null)
            {

                if (MessageBox.Show("Deleting this item cannot be undone and will be removed from the database, are you ok with this?",
                        "Are you sure?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    try
                    {


                        // The row is removed from the list only after the save returns. If the
                        // save throws, the catch runs before Remove, so the row stays in the grid
                        // with IsDeleted still set.
                        row.IsDeleted = true;
                        await DataAccess.ProcessChangesAsync(new[] { row });

                        recordTypes.Remove(row);
                        gridView1.RefreshData();

                        MessageBox.Show("The item has been deleted.", "Note Deleted");
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show("Unable to delete item:\n" + exception.Message, "Operation Failed");
                    }
                }
            }
        }

        private void AddItemBtn_Click(object sender, EventArgs e)
        {
            // The new row's values are typed into the grid. ShowingEditor cancels the name and
            // unit editors only for rows whose IsNew is false.
            gridView1.AddNewRow();
        }

        private async void RefreshItemsBtn_Click(object sender, EventArgs e)
        {
            // Builds and binds a new list, so any edit not yet sent by Update is dropped from the
            // grid.
            await LoadDataAsync();
        }

        /// <summary>
        /// Edits are kept in the list until Update sends the rows marked as modified.
        /// </summary>
        private void gridView1_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // GetRow yields null for a handle with no data row, and the pattern match then skips
            // the flag.
            if (gridView1.GetRow(e.RowHandle) is RecordTypeDataModel row)
                row.IsModified = true;
        }

        private void CancelItemBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private async void SaveItemBtn_Click(object sender, EventArgs e)
        {
            try
            {

                // The cast matches the RecordTypeList bound in LoadDataAsync. The whole list is
                // passed, not only the changed rows.
                await DataAccess.ProcessChangesAsync((BindingList<Model.RecordTypeDataModel>)gridControl1.DataSource);

                MessageBox.Show("Settings saved succesfully.");

                GC.Collect();
            }
            catch (Exception exception)
            {
                MessageBox.Show("Unable to update item:\n" + exception.Message, "Operation Failed");
            }
        }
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
            this.components = new System.ComponentModel.Container();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.SaveItemBtn = new DevExpress.XtraEditors.SimpleButton();
            this.CancelItemBtn = new DevExpress.XtraEditors.SimpleButton();
            this.AddItemBtn = new DevExpress.XtraEditors.SimpleButton();
            this.DeleteItemBtn = new DevExpress.XtraEditors.SimpleButton();
            this.RefreshItemsBtn = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.navCountSpin.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.Location = new System.Drawing.Point(11, 32);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(803, 350);
            this.gridControl1.TabIndex = 0;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
        this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsSelection.MultiSelect = true;
            this.gridView1.OptionsSelection.UseIndicatorForSelection = false;
            this.gridView1.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView1_CellValueChanged);
            // 
            // SaveItemBtn
            // 
            this.SaveItemBtn.CausesValidation = false;
            this.SaveItemBtn.Location = new System.Drawing.Point(731, 388);
            this.SaveItemBtn.Name = "SaveItemBtn";
            this.SaveItemBtn.Size = new System.Drawing.Size(88, 28);
            this.SaveItemBtn.TabIndex = 13;
            this.SaveItemBtn.Text = "Update";
            this.SaveItemBtn.Click += new System.EventHandler(this.SaveItemBtn_Click);
            // 
            // CancelItemBtn
            // 
            this.CancelItemBtn.CausesValidation = false;
            this.CancelItemBtn.Location = new System.Drawing.Point(907, 388);
            this.CancelItemBtn.Name = "CancelItemBtn";
            this.CancelItemBtn.Size = new System.Drawing.Size(69, 28);
            this.CancelItemBtn.TabIndex = 12;
            this.CancelItemBtn.Text = "Close";
            this.CancelItemBtn.Click += new System.EventHandler(this.CancelItemBtn_Click);
            // 
            // AddItemBtn
            // 
            this.AddItemBtn.CausesValidation = false;
            this.AddItemBtn.Location = new System.Drawing.Point(197, 388);
            this.AddItemBtn.Name = "AddItemBtn";
            this.AddItemBtn.Size = new System.Drawing.Size(88, 28);
            this.AddItemBtn.TabIndex = 14;
            this.AddItemBtn.Text = "Add";
            this.AddItemBtn.Click += new System.EventHandler(this.AddItemBtn_Click);
            // 
            // DeleteItemBtn
            // 
            this.DeleteItemBtn.CausesValidation = false;
            this.DeleteItemBtn.Location = new System.Drawing.Point(549, 388);
            this.DeleteItemBtn.Name = "DeleteItemBtn";
            this.DeleteItemBtn.Size = new System.Drawing.Size(88, 28);
            this.DeleteItemBtn.TabIndex = 15;
            this.DeleteItemBtn.Text = "Delete";
            this.DeleteItemBtn.Click += new System.EventHandler(this.DeleteItemBtn_Click);
            // 
            // RefreshItemsBtn
            // 
            this.RefreshItemsBtn.CausesValidation = false;
            this.RefreshItemsBtn.Location = new System.Drawing.Point(373, 388);
            this.RefreshItemsBtn.Name = "RefreshItemsBtn";
            this.RefreshItemsBtn.Size = new System.Drawing.Size(153, 28);
            this.RefreshItemsBtn.TabIndex = 16;
            this.RefreshItemsBtn.Text = "Refresh From Database";
            this.RefreshItemsBtn.Click += new System.EventHandler(this.RefreshItemsBtn_Click);
            // 
            // EditRecordTypes
            // 
            this.AcceptButton = this.SaveItemBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelItemBtn;
            this.ClientSize = new System.Drawing.Size(1004, 428);
            this.Controls.Add(this.RefreshItemsBtn);
            this.Controls.Add(this.DeleteItemBtn);
            this.Controls.Add(this.AddItemBtn);
            this.Controls.Add(this.CancelItemBtn);
            this.Controls.Add(this.SaveItemBtn);
            this.Controls.Add(this.gridControl1);
            this.Name = "EditRecordTypes";
            this.Text = "Edit Record Types";
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.Controls.SetChildIndex(this.SaveItemBtn, 0);
            this.Controls.SetChildIndex(this.CancelItemBtn, 0);
            this.Controls.SetChildIndex(this.AddItemBtn, 0);
            this.Controls.SetChildIndex(this.DeleteItemBtn, 0);
            this.Controls.SetChildIndex(this.RefreshItemsBtn, 0);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.navCountSpin.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private SimpleButton SaveItemBtn;
        private SimpleButton CancelItemBtn;
        private SimpleButton AddItemBtn;
        private SimpleButton DeleteItemBtn;
        private SimpleButton RefreshItemsBtn;
    }
}
