/*
 * Edits the site statuses in a single grid and stores each change row by row, with no save button.
 * LoadDataAsync fills _siteStatusesList and binds it to the grid. The handlers attached once in
 * SetupGridEvents check a row when it is left and store it at once if it passes. They also turn
 * the delete button into a confirmed delete that stores the removal before the row leaves the
 * list. The parameterless constructor attaches none of these handlers. Reset restores the title
 * and default sort, then calls PerformReset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using BralaNex.DataAccess;
using BralaNex.EditForms;
using BralaNex.Model;
using BralaNex.ColumnEditors;
using System.Drawing;

namespace BralaNex
{
    /// <summary>
    /// Form for editing SiteStatuses.
    /// Master: SiteStatuses
    /// </summary>
    public class EditSiteStatuses : VentsimNotesForm
    {
        /// <summary>
        /// The list bound to the grid. The grid's own delete is always cancelled, so rows leave the
        /// grid only when the deleting handler removes them from this list.
        /// </summary>
        private List<SiteStatusDataModel> _siteStatusesList;

        #region Constructor

        /// <summary>
        /// Parameterless constructor for the designer
        /// </summary>
        public EditSiteStatuses()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor with dependencies
        /// </summary>
        /// <param name="notesDataAccess">The data access layer</param>
        /// <param name="ventsimNoteLookups">Shared lookup repository items</param>
        public EditSiteStatuses(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the view and button these handlers
            // attach to.
            SetupGridEvents();
        }

        #endregion

        #region Setup

        private void SetupForm()
        {
            this.Text = "Site Statuses";
        }

        /// <summary>
        /// SetupGridEvents runs once, from the constructor, so reloading does not attach the
        /// delete, validation and deleting handlers again.
        /// </summary>
        protected override async Task LoadDataAsync()
        {
            // Each load replaces the list, and the grid is rebound to the new one.
            _siteStatusesList = await DataAccess.GetAllSiteStatuses(true);
            siteStatusGridControl.DataSource = _siteStatusesList;
            SetFormatting();
        }
        private void SetupGridEvents()
        {
            // Setup delete button handler
            deleteButton_SiteStatuses.Click += (s, e) =>
            {
                var focusedView = siteStatusGridControl.FocusedView as GridView;
                if (focusedView == null || focusedView != gridView_SiteStatuses) return;

                // A negative handle means no data row is focused, for example while the new-item
                // row has focus.
                if (focusedView.FocusedRowHandle < 0)
                {
                    SetStatus("Select a Site Status to Delete.", Color.Red, true);
                    return;
                }

                var confirmResult = ConfirmDelete();
                if (confirmResult == DialogResult.Yes)
                {
                    // DeleteSelectedRows raises RowDeleting for the selected rows, and that
                    // handler does the store delete.
                    focusedView.DeleteSelectedRows();
                }
            };

            // Setup validation event handlers
            gridView_SiteStatuses.InvalidRowException += (s, e) =>
            {
                string errorMsg = GetRowValidationMessage(e.RowHandle, s as ColumnView) ?? e.ErrorText;
                SetStatus(errorMsg, Color.Red);
                e.ExceptionMode = DevExpress.XtraEditors.Controls.ExceptionMode.Ignore;
            };

            // A valid row is stored as soon as it is left, as the delete below stores at once.
            gridView_SiteStatuses.ValidateRow += async (s, e) =>
            {
                // Everything above the awaited ProcessChangesAsync runs before the handler returns
                // to the grid. Any check that sets e.Valid must stay above that await, or it is
                // read too late.
                if (e.Row is SiteStatusDataModel model)
                {
                    ClearStatus();
                    var errorMessage = GetRowValidationMessage(e.RowHandle, gridView_SiteStatuses);

                    // Check if the SiteStatus ID is already in use
                    if (e.Row is SiteStatusDataModel)
                    {
                        // A status whose name already appears on another status of the shared
                        // SiteStatuses lookup is refused as a duplicate.
                        if (Lookups.SiteStatuses.Any(x => x.Id != model.Id && x.Status == model.Status))
                        {
                            // Example: if the lookup holds Id 1 "Open", a row with Id 2 named
                            // "Open" is refused here. Row Id 1 saved again as "Open" passes,
                            // because its own Id is skipped.
                            e.Valid = false;
                            e.ErrorText = "Site Status ID is already in used.";
                            SetStatus(e.ErrorText, Color.Red, true);
                        }
                    }

                    // When both checks fail, this message replaces the duplicate one in the status
                    // bar, but e.ErrorText keeps the duplicate text.
                    if (errorMessage != null)
                    {
                        e.Valid = false;
                        SetStatus(errorMessage, Color.Red, true);
                    }

                    if (e.Valid)
                    {
                        // Only a row that passed is flagged and stored, and it is stored alone. If
                        // the store fails, the row stays in the grid, still flagged, and the error
                        // is shown.
                        model.IsModified = true;
                        try
                        {
                            await DataAccess.ProcessChangesAsync(new[] { model });
                        }
                        catch (Exception ex)
                        {
                            ShowError("The site status could not be saved: " + ex.Message, ex);
                        }
                    }
                }
            };

            gridView_SiteStatuses.RowDeleting += gridView_SiteStatuses_RowDeleting;
        }

        #endregion

        #region Event Handlers

        private void gridView_SiteStatuses_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // Columns are found by name string; if Id or Status is not a column these lookups
            // return null and the next line throws.
            var idColumn = gridView_SiteStatuses.Columns["Id"];
            // Id is locked and the column widened each time a new row starts.
            idColumn.OptionsColumn.AllowEdit = false;
            var siteStatusCol = gridView_SiteStatuses.Columns["Status"];
            siteStatusCol.Width = 500;

        }

        private void siteStatusesResetButton_Click(object sender, EventArgs e)
        {
            SetupForm();
            // Clear grid filters, sorting, grouping to defaults
            MakeDefaultGridColumnSort(gridView_SiteStatuses);
            // PerformReset is not awaited, so the click handler returns before it completes.
            PerformReset();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void gridView_SiteStatuses_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Suppressing the key press keeps the grid's own Enter handling from also running.
                e.SuppressKeyPress = true;
                e.Handled = true;
                // PostEditor writes the open editor's value into the row before AddNewRow moves
                // focus to the new-item row.
                gridView_SiteStatuses.PostEditor();
                gridView_SiteStatuses.AddNewRow();
            }
        }

        private async void gridView_SiteStatuses_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            var row = e.Row as SiteStatusDataModel;
            // The grid row goes only after the awaited store delete; a delete that throws keeps it
            // and says why.
            e.Cancel = true;
            row.IsDeleted = true;
            try
            {
                await DataAccess.ProcessChangesAsync(new[] { row });
            }
            catch (Exception ex)
            {
                // The flag is cleared so the row is left as it was before the delete was tried.
                row.IsDeleted = false;
                ShowError("The site status could not be deleted: " + ex.Message, ex);
                return;
            }
            // The grid's delete was cancelled, so the row leaves only by being removed from the
            // bound list and refreshed.
            _siteStatusesList.Remove(row);
            gridView_SiteStatuses.RefreshData();
        }

        #endregion

        #region Designer

        private IContainer components;
        private DevExpress.XtraGrid.GridControl siteStatusGridControl;
        private GridView gridView_SiteStatuses;
        private SimpleButton siteStatusesResetButton;
        private SimpleButton deleteButton_SiteStatuses;

        /// <summary>
        /// The delete button's Click is not wired here. It is attached in SetupGridEvents, which
        /// the parameterless constructor does not call.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.siteStatusGridControl = new DevExpress.XtraGrid.GridControl();
            this.gridView_SiteStatuses = new GridView();
            this.siteStatusesResetButton = new SimpleButton();
            this.deleteButton_SiteStatuses = new SimpleButton();
            ((ISupportInitialize)(this.siteStatusGridControl)).BeginInit();
            ((ISupportInitialize)(this.gridView_SiteStatuses)).BeginInit();
            this.SuspendLayout();
            //
            // siteStatusGridControl
            //
            this.siteStatusGridControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            this.siteStatusGridControl.Location = new Point(12, 12);
            this.siteStatusGridControl.MainView = this.gridView_SiteStatuses;
            this.siteStatusGridControl.Name = "siteStatusGridControl";
            this.siteStatusGridControl.Size = new Size(776, 387);
            this.siteStatusGridControl.TabIndex = 0;
            this.siteStatusGridControl.ViewCollection.AddRange(new BaseView[] {
                this.gridView_SiteStatuses});
            //
            // gridView_SiteStatuses
            //
            this.gridView_SiteStatuses.GridControl = this.siteStatusGridControl;
            this.gridView_SiteStatuses.Name = "gridView_SiteStatuses";
            this.gridView_SiteStatuses.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            this.gridView_SiteStatuses.OptionsView.ShowGroupPanel = false;
            this.gridView_SiteStatuses.InitNewRow += new InitNewRowEventHandler(this.gridView_SiteStatuses_InitNewRow);
            this.gridView_SiteStatuses.KeyDown += new KeyEventHandler(this.gridView_SiteStatuses_KeyDown);
            //
            // siteStatusesResetButton
            //
            this.siteStatusesResetButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.siteStatusesResetButton.Location = new Point(632, 405);
            this.siteStatusesResetButton.Name = "siteStatusesResetButton";
            this.siteStatusesResetButton.Size = new Size(75, 23);
            this.siteStatusesResetButton.TabIndex = 1;
            this.siteStatusesResetButton.Text = "Reset";
            this.siteStatusesResetButton.Click += new EventHandler(this.siteStatusesResetButton_Click);
            //
            // deleteButton_SiteStatuses
            //
            this.deleteButton_SiteStatuses.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.deleteButton_SiteStatuses.Location = new Point(713, 405);
            this.deleteButton_SiteStatuses.Name = "deleteButton_SiteStatuses";
            this.deleteButton_SiteStatuses.Size = new Size(75, 23);
            this.deleteButton_SiteStatuses.TabIndex = 2;
            this.deleteButton_SiteStatuses.Text = "Delete";
            //
            // EditSiteStatuses
            //
            this.ClientSize = new Size(800, 440);
            this.Controls.Add(this.deleteButton_SiteStatuses);
            this.Controls.Add(this.siteStatusesResetButton);
            this.Controls.Add(this.siteStatusGridControl);
            this.Name = "EditSiteStatuses";
            this.Text = "Site Statuses";
            ((ISupportInitialize)(this.siteStatusGridControl)).EndInit();
            ((ISupportInitialize)(this.gridView_SiteStatuses)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
