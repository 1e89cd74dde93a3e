using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex
{
    /// <summary>
    /// Form for the activities grid.
    /// </summary>
    public class EditActivities : BralaNex.EditForms.VentsimNotesForm
    {
        /// <summary>
        /// Cleans up any resources being used
        /// </summary>
        /// 
        /// <param name="disposing">Flag to indicate if the object should be disposed of the resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region WinForms designer
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl grdActivities;
        private DevExpress.XtraGrid.Views.Grid.GridView gDActivity;
        private DevExpress.XtraEditors.SimpleButton btnRefresh;
        private DevExpress.XtraEditors.SimpleButton btnSave;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grdActivities = new DevExpress.XtraGrid.GridControl();
            this.gDActivity = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnRefresh = new DevExpress.XtraEditors.SimpleButton();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.grdActivities)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gDActivity)).BeginInit();
            this.SuspendLayout();
            // 
            // grdActivities
            // 
            this.grdActivities.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdActivities.Location = new System.Drawing.Point(12, 12);
            this.grdActivities.MainView = this.gDActivity;
            this.grdActivities.Name = "grdActivities";
            this.grdActivities.Size = new System.Drawing.Size(476, 347);
            this.grdActivities.TabIndex = 0;
            this.grdActivities.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gDActivity});
            // 
            // gDActivity
            // 
            this.gDActivity.GridControl = this.grdActivities;
            this.gDActivity.Name = "gDActivity";
            this.gDActivity.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            this.gDActivity.OptionsView.ShowGroupPanel = false;
            this.gDActivity.InitNewRow += new InitNewRowEventHandler(this.GDActivity_InitNewRow);
            this.gDActivity.RowDeleting += new DevExpress.Data.RowDeletingEventHandler(this.GDActivity_RowDeleting);
            this.gDActivity.CellValueChanged += new CellValueChangedEventHandler(this.GDActivity_CellValueChanged);
            this.gDActivity.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GDActivity_KeyDown);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefresh.Location = new System.Drawing.Point(332, 365);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(75, 23);
            this.btnRefresh.TabIndex = 1;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new System.EventHandler(this.BtnRefresh_Click);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(413, 365);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // EditActivities
            // 
            this.ClientSize = new System.Drawing.Size(500, 400);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.grdActivities);
            this.Name = "EditActivities";
            this.Text = "Activities";
            ((System.ComponentModel.ISupportInitialize)(this.grdActivities)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gDActivity)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
        #region ctors

        public EditActivities()
            : base(null, null)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Form for the activities grid.
        /// </summary>
        public EditActivities(BralaNex.DataAccess.INotesDataAccess notesDataAccess, BralaNex.ColumnEditors.VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
        }

        #endregion ctors


        /// <summary>
        /// Single list owned by the form and reused across loads; it is the grid's data source and
        /// the argument to the update.
        /// </summary>
        private readonly List<ActivitiesDataModel> _activitiesList = new List<ActivitiesDataModel>();

        /// <summary>
        /// Rows deleted in the grid since the last load; the save sends them marked as deleted.
        /// </summary>
        private readonly List<ActivitiesDataModel> _deletedActivities = new List<ActivitiesDataModel>();
        #region VentsimNoteForm Template Methods

        private void ResetFilter()
        {
            MakeDefaultGridColumnSort(gDActivity);
        }

        protected override async Task LoadDataAsync()
        {
            // ConfigureAwait(true) resumes on the UI thread, which the grid binding below
            // requires.
            var activities = await DataAccess.GetAllActivities(true).ConfigureAwait(true);
            // The list is cleared and refilled in place rather than replaced, so the grid stays
            // bound to the same instance that SaveGridAsync passes to the data access.
            _activitiesList.Clear();
            _activitiesList.AddRange(activities);
            _deletedActivities.Clear();
            grdActivities.DataSource = _activitiesList;
            SetFormatting();
            // The data source reference is unchanged after a reload, so the grid is told
            // explicitly to re-read the rows.
            grdActivities.RefreshDataSource();
        }

        private async Task SaveGridAsync()
        {
            // A cell still in its editor has not reached the bound list yet; committing first
            // keeps the last edit from being left out of the save.
            if (gDActivity.IsEditing)
            {
                gDActivity.CommitEditingAndPostChanges();
            }
            // The whole list is sent, including rows added through the grid, since they are
            // appended to this same list, and the rows deleted since the load.
            _deletedActivities.ForEach(row => row.IsDeleted = true);
            await DataAccess.ProcessChangesAsync(_activitiesList.Concat(_deletedActivities).ToList()).ConfigureAwait(true);
            // Reloading after the update replaces the in-memory rows with the stored state.
            await LoadDataAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// This method is called when a new row is initialised in the grid control.
        /// </summary>
        /// <param name="sender">The source of the event, typically the GridView that triggered the event.</param>
        /// <param name="e">An InitNewRowEventArgs instance that contains the event data, including row handle and other details.</param>
        private void GDActivity_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            var view = (GridView)sender;

            // Set default values for the new row
            view.SetRowCellValue(e.RowHandle, "Name", string.Empty);
            // IsActive starts true on rows created in the grid; rows loaded from the data access
            // keep whatever value they arrived with.
            view.SetRowCellValue(e.RowHandle, "IsActive", true);
        }

        /// <summary>
        /// async void is only acceptable here as an event handler; an exception from the save
        /// is shown to the user instead of surfacing on the UI message loop.
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                await SaveGridAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ShowError("The activities could not be saved: " + ex.Message, ex);
            }
        }

        private async void BtnRefresh_Click(object sender, EventArgs e)
        {
            ResetFilter();
            await LoadDataAsync().ConfigureAwait(true);
        }

        private void GDActivity_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Delete removes the selected rows, unless a cell editor is open, where it edits the
            // text.
            if (e.KeyCode == System.Windows.Forms.Keys.Delete && gDActivity.FocusedRowHandle >= 0 && !gDActivity.IsEditing)
            {
                gDActivity.DeleteSelectedRows();
                e.Handled = true;
            }
        }

        private void GDActivity_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            ValidationHelper.Grid_RowDeleting(sender, e, _deletedActivities);
        }

        /// <summary>
        /// Loaded rows are not tracked by their properties; an edited row is marked for the save.
        /// </summary>
        private void GDActivity_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (gDActivity.GetRow(e.RowHandle) is ActivitiesDataModel row)
                row.IsModified = true;
        }

        #endregion VentsimNoteForm Template Methods
    }
}
