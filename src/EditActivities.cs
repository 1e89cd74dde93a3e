using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;

namespace BralaNex
{
    /// <summary>
    /// Form for activities grid id:EditActivities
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

        }
        #region WinForms designer
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraGrid.GridControl grdActivities;
        private DevExpress.XtraGrid.Views.Grid.GridView gDActivity;
        private DevExpress.XtraEditors.SimpleButton btnRefresh;
        private DevExpress.XtraEditors.SimpleButton btnSave;

        private void InitializeComponent()
        {

        }

        #endregion
        #region ctors

        public EditActivities()
            : base(null, null)
        {


        }

        /// <summary>
        /// Form for activities grid id:EditActivities
        /// </summary>
        public EditActivities(BralaNex.DataAccess.INotesDataAccess notesDataAccess, BralaNex.ColumnEditors.VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {



        }

        #endregion ctors


        /// <summary>
        /// Single list owned by the form and reused across loads; it is the grid's data source and
        /// the argument to the update.
        /// </summary>
        private readonly List<ActivitiesDataModel> _mActivitiesList = new List<ActivitiesDataModel>();
        #region VentsimNoteForm Template Methods

        private void ResetFilter()
        {
        }

        protected override async Task LoadDataAsync()
        {
            // ConfigureAwait(true) resumes on the UI thread, which the grid binding below
            // requires.
            var activities = await _notesDataAccess.GetActivitiesAsync().ConfigureAwait(true);
            // The list is cleared and refilled in place rather than replaced, so the grid stays
            // bound to the same instance that SaveGridAsync passes to the data access.
            _mActivitiesList.Clear();
            _mActivitiesList.AddRange(activities);
            grdActivities.DataSource = _mActivitiesList;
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
            // appended to this same list.
            await _notesDataAccess.UpdateActivitiesAsync(_mActivitiesList).ConfigureAwait(true);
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
            view.SetRowCellValue(e.RowHandle, "ActivityName", string.Empty);
            // Empty strings rather than null give text columns a defined starting value for a new
            // row.
            view.SetRowCellValue(e.RowHandle, "Burden", string.Empty);
            view.SetRowCellValue(e.RowHandle, "Notes", string.Empty);
            view.SetRowCellValue(e.RowHandle, "ChairmanOnly", false);
            // NewLine starts true on rows created in the grid; rows loaded from the data access
            // keep whatever value they arrived with.
            view.SetRowCellValue(e.RowHandle, "NewLine", true);
        }

        /// <summary>
        /// async void is only acceptable here as an event handler; an exception from the save
        /// surfaces on the UI message loop instead of returning to a caller.
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            await SaveGridAsync().ConfigureAwait(true);
        }

        private void BtnRefresh_Click(object sender, EventArgs e)
        {
        }

        private void GDActivity_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }

        private void GDActivity_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
        }

        #endregion VentsimNoteForm Template Methods
    }
}
