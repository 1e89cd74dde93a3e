/*
 * Shows all units in a grid that stores each edit as soon as it is made, with no Update button.
 * LoadDataAsync accepts every row, binds the list returned by GetAllUnits, and then sets the
 * navigation counter over that list. Delete saves the focused unit with IsDeleted set and removes
 * it from the same list. Both the delete code and the counter code read the data source as
 * List<UnitDataModel>, so both depend on that type.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using MessageBox = DevExpress.XtraEditors.XtraMessageBox;

namespace BralaNex
{
    public class EditUnits : VentsimNotesForm
    {
        public EditUnits()
        {
            InitializeComponent();
        }

        public EditUnits(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
        }

        protected override async Task LoadDataAsync()
        {
            gridView1.InvalidRowException += (s, e) => e.ExceptionMode = ExceptionMode.Ignore;
            gridView1.ValidateRow += (s, e) => e.Valid = true;

            // The list is bound as returned, not wrapped, so removing a unit from it in Delete
            // changes what the grid shows after RefreshData.
            var data = await DataAccess.GetAllUnits(true);
            gridControl1.DataSource = data;
            SetFormatting();

            await SetNavigationToDataSourceAsync();
        }

        private async Task SetNavigationToDataSourceAsync()
        {
            // The counter is set only when the data source is a List of units; otherwise it is
            // left as it was. The indexes passed to the predicate refer to items, the bound list.
            // For example, with Ids 4, 0 and 9 the count is 3, and indexes 0 and 2 match.
            if (gridControl1.DataSource is List<Model.UnitDataModel> items)
            {
                // The predicate marks a row when its Id is above zero, so 0 or negative Id values
                // (units made offline and not yet synced) are never counted as matches.
                ConfigureNavigationCounter(items.Count, i => items[i].Id > 0);
            }
        }

        private async void DeleteItemBtn_Click(object sender, EventArgs e)
        {
            // A negative or out-of-range index leaves row null, and nothing happens.
            var currentIndex = gridView1.GetFocusedDataSourceRowIndex();
            var units = (List<Model.UnitDataModel>)gridControl1.DataSource;
            var row = units != null && currentIndex >= 0 && currentIndex < units.Count ? units[currentIndex] : null;
            if (row != null)
            {

                if (MessageBox.Show("Deleting this item cannot be undone and will be removed from the database, are you ok with this?",
                        "Are you sure?", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    try
                    {


                        // Removal waits until the save returns, so a failed save leaves the unit
                        // listed with IsDeleted still set.
                        row.IsDeleted = true;
                        await DataAccess.ProcessChangesAsync(new[] { row });

                        units.Remove(row);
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

        /// <summary>
        /// The form has no save button: an edited unit is stored as soon as its cell changes.
        /// </summary>
        private async void gridView1_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // Each change sends only its own row. Every edit starts a separate call to
            // ProcessChangesAsync, and the grid does not wait for it.
            if (gridView1.GetRow(e.RowHandle) is Model.UnitDataModel row)
            {
                row.IsModified = true;
                await DataAccess.ProcessChangesAsync(new[] { row });
            }
        }

        private void CancelItemBtn_Click(object sender, EventArgs e)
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
            this.CancelItemBtn = new DevExpress.XtraEditors.SimpleButton();
            this.DeleteItemBtn = new DevExpress.XtraEditors.SimpleButton();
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
            this.gridControl1.Size = new System.Drawing.Size(579, 350);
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
            // CancelItemBtn
            // 
            this.CancelItemBtn.CausesValidation = false;
            this.CancelItemBtn.Location = new System.Drawing.Point(516, 388);
            this.CancelItemBtn.Name = "CancelItemBtn";
            this.CancelItemBtn.Size = new System.Drawing.Size(75, 28);
            this.CancelItemBtn.TabIndex = 12;
            this.CancelItemBtn.Text = "Close";
            this.CancelItemBtn.Click += new System.EventHandler(this.CancelItemBtn_Click);
            // 
            // DeleteItemBtn
            // 
            this.DeleteItemBtn.Location = new System.Drawing.Point(318, 388);
            this.DeleteItemBtn.Name = "DeleteItemBtn";
            this.DeleteItemBtn.Size = new System.Drawing.Size(129, 28);
            this.DeleteItemBtn.TabIndex = 11;
            this.DeleteItemBtn.Text = "Delete Selected Item";
            this.DeleteItemBtn.Click += new System.EventHandler(this.DeleteItemBtn_Click);
            // 
            // navCountSpin
            // 
            this.navCountSpin.Location = new System.Drawing.Point(11, 392);
            // 
            // EditUnits
            // 
            this.AcceptButton = this.DeleteItemBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelItemBtn;
            this.ClientSize = new System.Drawing.Size(603, 428);
            this.Controls.Add(this.CancelItemBtn);
            this.Controls.Add(this.DeleteItemBtn);
            this.Controls.Add(this.gridControl1);
            this.Name = "EditUnits";
            this.Text = "Edit Units";
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.Controls.SetChildIndex(this.DeleteItemBtn, 0);
            this.Controls.SetChildIndex(this.CancelItemBtn, 0);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.navCountSpin.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private SimpleButton CancelItemBtn;
        private SimpleButton DeleteItemBtn;
    }
}
