using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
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
    /// Form for editing ReasonsRecordType Master-Detail.
    /// Master: Reason
    /// Detail: ReasonsRecordType (the record types linked to the reason)
    /// </summary>
    public class EditReasons : VentsimNotesForm
    {
        #region Fields

        /// <summary>
        /// Holds every Reason row loaded once; the delete guard and the empty-detail check both
        /// read this list, so it must stay in step with what is shown.
        /// </summary>
        private List<ReasonDataModel> _reasonList;
        private RepositoryItemLookUpEdit _parentRecordTypeLookup;

        #endregion

        #region Constructor

        /// <summary>
        /// Parameterless constructor for the designer
        /// </summary>
        public EditReasons()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor with dependencies
        /// </summary>
        /// <param name="notesDataAccess">The data access layer</param>
        /// <param name="ventsimNoteLookups">Shared lookup repository items</param>
        public EditReasons(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();

            // Setup grid event handlers
            SetupGridEvents();

            // Setup master-detail relationship
            SetupMasterDetailRelationship();
        }

        #endregion

        #region Setup

        private void SetupForm()
        {
            this.Text = "Reason Record Types";
        }

        /// <summary>
        /// The reasons come with their linked record types (the detail rows). The lookup is set up
        /// only after the load, once the detail columns exist.
        /// </summary>
        protected override async Task LoadDataAsync()
        {
            // Load master data (Reason) with its detail rows; read again, so the rows edited here
            // are not the ones kept for the lookups
            _reasonList = await DataAccess.GetAllReasons(true);
            reasonsRecordTypeGridControl.DataSource = _reasonList;
            SetFormatting();

            // Setup parent RecordType lookup after data is loaded
            SetupParentRecordTypeLookup();
        }

        /// <summary>
        /// Setup the lookup for the RecordType combobox of the detail rows
        /// This prevents duplicate RecordTypes from appearing to viewer as a list of checkboxes when only one is supposed to be selected
        /// </summary>
        private void SetupParentRecordTypeLookup()
        {
            // Every stored record type is offered by its name.
            _parentRecordTypeLookup = new RepositoryItemLookUpEdit
            {
                DataSource = new BindingSource
                {
                    DataSource = Lookups.RecordTypes
                },
                DisplayMember = "Name",
                ValueMember = "Id",
                ShowHeader = false,
                BestFitMode = BestFitMode.BestFitResizePopup,
            };

            // Columns are found by model property name, so renaming RecordTypeId on the
            // model silently leaves this column without the lookup.
            var parentRecordTypeIDGridColumn = gridView_ReasonListing.Columns[nameof(ReasonsRecordTypeDataModel.RecordTypeId)];
            if (parentRecordTypeIDGridColumn != null)
            {
                parentRecordTypeIDGridColumn.ColumnEdit = _parentRecordTypeLookup;
            }
        }

        /// <summary>
        /// Called once from the constructor; the handlers stay attached across reloads.
        /// </summary>
        private void SetupGridEvents()
        {
            // Setup validation event handlers
            gridView_ReasonsRecordTypes.InvalidRowException += (s, e) =>
            {
                string errorMsg = GetRowValidationMessage(e.RowHandle, s as ColumnView);
                SetStatus(errorMsg, Color.Red);
                // NoAction suppresses the grid's own error dialog and keeps the user on the row; the
                // message goes to the status bar instead.
                e.ExceptionMode = DevExpress.XtraEditors.Controls.ExceptionMode.NoAction;
            };
            gridView_ReasonListing.InvalidRowException += (s, e) =>
            {
                string errorMsg = GetRowValidationMessage(e.RowHandle, s as ColumnView) ?? e.ErrorText;
                SetStatus(errorMsg, Color.Red);
                e.ExceptionMode = DevExpress.XtraEditors.Controls.ExceptionMode.NoAction;
            };

            gridView_ReasonsRecordTypes.ValidateRow += (s, e) =>
            {
                if (e.Row is ReasonDataModel model)
                {
                    ClearStatus();
                    // The first required field left empty, prefixed by the row's display line
                    var msg = GetRowValidationMessage(e.RowHandle, s as ColumnView);

                    if (msg != null)
                    {
                        e.Valid = false;
                        SetStatus(msg, Color.Red, true);
                    }
                }
            };

            // Setup delete button handler
            deleteButton_ReasonsRecordType.Click += (s, e) =>
            {
                var focusedView = reasonsRecordTypeGridControl.FocusedView as GridView;
                // Both delete handlers share one button; this one acts only when the master view
                // has focus and the detail handler returns early.
                if (focusedView == null || focusedView != gridView_ReasonsRecordTypes) return;

                if (focusedView.FocusedRowHandle < 0)
                {
                    SetStatus("Select a Reason Record Type to Delete.", Color.Red, true);
                    return;
                }

                var confirmResult = ConfirmDelete();
                if (confirmResult == DialogResult.Yes)
                {
                    // Deletion goes through RowDeleting, where a type that still holds Reasons is
                    // refused.
                    focusedView.DeleteSelectedRows();
                }
            };

            gridView_ReasonListing.ValidateRow += (s, e) =>
            {
                if (e.Row is ReasonsRecordTypeDataModel model)
                {
                    ClearStatus();
                    var msg = GetRowValidationMessage(e.RowHandle, s as ColumnView);

                    // A record type is linked to a reason once: the row is refused when its
                    // reason already holds another link to the same record type.
                    var reason = gridView_ReasonsRecordTypes.GetRow(gridView_ReasonsRecordTypes.FocusedRowHandle) as ReasonDataModel;
                    if (reason?.RecordTypes?.Count(x => x.RecordTypeId == model.RecordTypeId) > 1)
                    {
                        msg = "Reason Type ID is already in used.";
                    }

                    if (msg != null)
                    {
                        e.Valid = false;
                        e.ErrorText = msg;
                        SetStatus(msg, Color.Red, true);
                    }
                }
            };

            // Edited rows are saved as modified, and a reason with edited record types with them
            gridView_ReasonsRecordTypes.CellValueChanged += (s, e) => MarkModified(gridView_ReasonsRecordTypes.GetRow(e.RowHandle));
            gridView_ReasonListing.CellValueChanged += (s, e) =>
            {
                MarkModified(gridView_ReasonListing.GetRow(e.RowHandle));
                MarkModified(gridView_ReasonsRecordTypes.GetRow(gridView_ReasonsRecordTypes.FocusedRowHandle));
            };

            // Second handler on the same Delete button; it acts only when a detail view has focus.
            deleteButton_ReasonsRecordType.Click += (s, e) =>
            {
                var focusedView = reasonsRecordTypeGridControl.FocusedView as GridView;
                var parentRowHandle = gridView_ReasonsRecordTypes.FocusedRowHandle;

                // Detail views are clones of the level template, so this comparison against the
                // master view, not the template, lets a focused clone through.
                if (focusedView == null || focusedView == gridView_ReasonsRecordTypes) return;

                if (focusedView.FocusedRowHandle < 0)
                {
                    SetStatus("Select a Reason Detail to Delete.", Color.Red, true);
                    return;
                }

                // A detail delete also needs a focused master row, so the detail is tied to a
                // known parent.
                if (parentRowHandle < 0)
                {
                    SetStatus("Select a parent Reason Record Type to Delete a Reason Detail.", Color.Red, true);
                    return;
                }

                var confirmResult = ConfirmDelete();
                if (confirmResult == DialogResult.Yes)
                {
                    focusedView.DeleteSelectedRows();
                }
            };

            gridView_ReasonsRecordTypes.RowDeleting += gridView_ReasonsRecordTypes_RowDeleting;
            gridView_ReasonListing.RowDeleting += gridView_ReasonListing_RowDeleting;
        }

        /// <summary>
        /// Setup master-detail relationship between ReasonsRecordType (master) and Reason (detail)
        /// Uses DevExpress native grid master-detail functionality
        /// </summary>
        private void SetupMasterDetailRelationship()
        {
            // Enable the expand/collapse buttons in the master grid
            gridView_ReasonsRecordTypes.OptionsDetail.EnableMasterViewMode = true;
            // Tabs and tooltips are hidden because there is only the single "RecordTypes" relation.
            gridView_ReasonsRecordTypes.OptionsDetail.ShowDetailTabs = false;
            gridView_ReasonsRecordTypes.OptionsDetail.EnableDetailToolTip = false;

            // Setup the master-detail relationship
            // When a row is expanded, get all RecordTypes linked to this Reason
            gridView_ReasonsRecordTypes.MasterRowGetRelationName += (s, e) =>
            {
                // Must match the RelationName on the level node in InitializeComponent, or the
                // detail view template is not applied.
                e.RelationName = nameof(ReasonDataModel.RecordTypes);
            };

            // When a detail row is empty, hide the tab
            gridView_ReasonsRecordTypes.MasterRowEmpty += (sender, e) =>
            {
                var masterView = sender as GridView;
                var masterRow = masterView.GetRow(e.RowHandle) as ReasonDataModel;

                // Reasons without linked record types show no expand button
                e.IsEmpty = !(masterRow?.RecordTypes?.Count > 0);
            };
        }

        #endregion

        #region Event Handlers

        private void gridView_ReasonListing_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // A new linked record type is saved with its reason
            MarkModified(gridView_ReasonsRecordTypes.GetRow(gridView_ReasonsRecordTypes.FocusedRowHandle));
        }

        private static void MarkModified(object row)
        {
            if (row is TrackChangeProperties model)
                model.IsModified = true;
        }

        /// <summary>
        /// Stores the new and edited reasons, with their linked record types, then loads them again
        /// </summary>
        private async void saveButton_ReasonsRecordType_Click(object sender, EventArgs e)
        {
            gridView_ReasonListing.CloseEditor();
            gridView_ReasonsRecordTypes.CloseEditor();
            // A link refused as a duplicate keeps the user on its row; it is not stored either.
            if (_reasonList.Any(r => r.RecordTypes?.GroupBy(x => x.RecordTypeId).Any(g => g.Count() > 1) == true))
            {
                SetStatus("Reason Type ID is already in used.", Color.Red, true);
                return;
            }
            try
            {
                await DataAccess.ProcessChangesAsync(_reasonList);
            }
            catch (Exception ex)
            {
                ShowError("The reasons could not be saved: " + ex.Message, ex);
                return;
            }
            await PerformReset();
        }

        private void resetButton_ReasonsRecordType_Click(object sender, EventArgs e)
        {
            SetupForm();
            // Clear grid filters, sorting, grouping to defaults
            MakeDefaultGridColumnSort(gridView_ReasonsRecordTypes);
            MakeDefaultGridColumnSort(gridView_ReasonListing);
            PerformReset();
        }

        /// <summary>
        /// Dispose the lookup if we've instantiated one
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();

                //dispose the lookups we created if any
                _parentRecordTypeLookup?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Refuses deletion while the Reason still holds linked record types; the count is quoted
        /// so the user knows how many to remove first.
        /// </summary>
        private async void gridView_ReasonsRecordTypes_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            var row = e.Row as ReasonDataModel;

            // Check if this Reason has linked record types
            var reasons = row.RecordTypes?.ToList() ?? new List<ReasonsRecordTypeDataModel>();

            if(reasons.Count > 0)
            {
                e.Cancel = true;
                SetStatus($"This Reason Record Type has ({reasons.Count}) Reason Detail(s). It is not ok to delete. Delete those reason detail(s) first then try again to delete this master Reason Record Type.", Color.Red, true);
            }
            else
            {
                // The row leaves the grid only after the awaited store delete; a delete that throws
                // keeps it and says why.
                e.Cancel = true;
                row.IsDeleted = true;
                try
                {
                    await DataAccess.ProcessChangesAsync(new List<ReasonDataModel> { row });
                }
                catch (Exception ex)
                {
                    row.IsDeleted = false;
                    ShowError("The reason could not be deleted: " + ex.Message, ex);
                    return;
                }
                _reasonList?.Remove(row);
                gridView_ReasonsRecordTypes.RefreshData();
            }
        }

        private async void gridView_ReasonListing_RowDeleting(object sender, DevExpress.Data.RowDeletingEventArgs e)
        {
            var row = e.Row as ReasonsRecordTypeDataModel;

            if (row != null)
            {
                // The row leaves its reason's list only after the awaited store delete, which keeps the
                // parent's delete guard and empty-detail check accurate once its last record type is
                // gone; a delete that throws keeps it and says why.
                var reason = gridView_ReasonsRecordTypes.GetRow(gridView_ReasonsRecordTypes.FocusedRowHandle) as ReasonDataModel;
                e.Cancel = true;
                row.IsDeleted = true;
                try
                {
                    await DataAccess.ProcessChangesAsync(new List<ReasonsRecordTypeDataModel> { row });
                }
                catch (Exception ex)
                {
                    row.IsDeleted = false;
                    ShowError("The record type could not be deleted: " + ex.Message, ex);
                    return;
                }
                reason?.RecordTypes?.Remove(row);
            }
            else
            {
                SetStatus("Please select the Reason Listing parent to delete an Reason Lising detail.", Color.Red, true);
            }
        }

        private void gridView_ReasonsRecordTypes_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            // New reasons always start with an empty list of record types, so the detail rows
            // can be added to it.
            gridView_ReasonsRecordTypes.SetRowCellValue(e.RowHandle, nameof(ReasonDataModel.RecordTypes), new BindingList<ReasonsRecordTypeDataModel>());
        }

        #endregion

        #region Designer

        private GridView gridView_ReasonListing;
        private IContainer components;
        private DevExpress.XtraGrid.GridControl reasonsRecordTypeGridControl;
        private GridView gridView_ReasonsRecordTypes;
        private SimpleButton resetButton_ReasonsRecordType;
        private SimpleButton saveButton_ReasonsRecordType;
        private SimpleButton deleteButton_ReasonsRecordType;
        private LabelControl labelControl1;
        private LabelControl labelControl2;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraGrid.GridLevelNode reasonsLevelNode = new DevExpress.XtraGrid.GridLevelNode();
            this.gridView_ReasonListing = new GridView();
            this.reasonsRecordTypeGridControl = new DevExpress.XtraGrid.GridControl();
            this.gridView_ReasonsRecordTypes = new GridView();
            this.resetButton_ReasonsRecordType = new SimpleButton();
            this.saveButton_ReasonsRecordType = new SimpleButton();
            this.deleteButton_ReasonsRecordType = new SimpleButton();
            this.labelControl1 = new LabelControl();
            this.labelControl2 = new LabelControl();
            ((ISupportInitialize)(this.gridView_ReasonListing)).BeginInit();
            ((ISupportInitialize)(this.reasonsRecordTypeGridControl)).BeginInit();
            ((ISupportInitialize)(this.gridView_ReasonsRecordTypes)).BeginInit();
            this.SuspendLayout();
            //
            // gridView_ReasonListing
            //
            this.gridView_ReasonListing.GridControl = this.reasonsRecordTypeGridControl;
            this.gridView_ReasonListing.Name = "gridView_ReasonListing";
            this.gridView_ReasonListing.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            this.gridView_ReasonListing.OptionsView.ShowGroupPanel = false;
            this.gridView_ReasonListing.InitNewRow += new InitNewRowEventHandler(this.gridView_ReasonListing_InitNewRow);
            //
            // reasonsRecordTypeGridControl
            //
            this.reasonsRecordTypeGridControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                | AnchorStyles.Left)
                | AnchorStyles.Right)));
            reasonsLevelNode.LevelTemplate = this.gridView_ReasonListing;
            reasonsLevelNode.RelationName = "RecordTypes";
            this.reasonsRecordTypeGridControl.LevelTree.Nodes.AddRange(new DevExpress.XtraGrid.GridLevelNode[] {
                reasonsLevelNode});
            this.reasonsRecordTypeGridControl.Location = new Point(12, 31);
            this.reasonsRecordTypeGridControl.MainView = this.gridView_ReasonsRecordTypes;
            this.reasonsRecordTypeGridControl.Name = "reasonsRecordTypeGridControl";
            this.reasonsRecordTypeGridControl.Size = new Size(776, 368);
            this.reasonsRecordTypeGridControl.TabIndex = 1;
            this.reasonsRecordTypeGridControl.ViewCollection.AddRange(new BaseView[] {
                this.gridView_ReasonsRecordTypes,
                this.gridView_ReasonListing});
            //
            // gridView_ReasonsRecordTypes
            //
            this.gridView_ReasonsRecordTypes.GridControl = this.reasonsRecordTypeGridControl;
            this.gridView_ReasonsRecordTypes.Name = "gridView_ReasonsRecordTypes";
            this.gridView_ReasonsRecordTypes.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            this.gridView_ReasonsRecordTypes.OptionsView.ShowGroupPanel = false;
            this.gridView_ReasonsRecordTypes.InitNewRow += new InitNewRowEventHandler(this.gridView_ReasonsRecordTypes_InitNewRow);
            //
            // resetButton_ReasonsRecordType
            //
            this.resetButton_ReasonsRecordType.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.resetButton_ReasonsRecordType.Location = new Point(632, 405);
            this.resetButton_ReasonsRecordType.Name = "resetButton_ReasonsRecordType";
            this.resetButton_ReasonsRecordType.Size = new Size(75, 23);
            this.resetButton_ReasonsRecordType.TabIndex = 2;
            this.resetButton_ReasonsRecordType.Text = "Reset";
            this.resetButton_ReasonsRecordType.Click += new EventHandler(this.resetButton_ReasonsRecordType_Click);
            //
            // saveButton_ReasonsRecordType
            //
            this.saveButton_ReasonsRecordType.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.saveButton_ReasonsRecordType.Location = new Point(551, 405);
            this.saveButton_ReasonsRecordType.Name = "saveButton_ReasonsRecordType";
            this.saveButton_ReasonsRecordType.Size = new Size(75, 23);
            this.saveButton_ReasonsRecordType.TabIndex = 5;
            this.saveButton_ReasonsRecordType.Text = "Save";
            this.saveButton_ReasonsRecordType.Click += new EventHandler(this.saveButton_ReasonsRecordType_Click);
            //
            // deleteButton_ReasonsRecordType
            //
            this.deleteButton_ReasonsRecordType.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.deleteButton_ReasonsRecordType.Location = new Point(713, 405);
            this.deleteButton_ReasonsRecordType.Name = "deleteButton_ReasonsRecordType";
            this.deleteButton_ReasonsRecordType.Size = new Size(75, 23);
            this.deleteButton_ReasonsRecordType.TabIndex = 3;
            this.deleteButton_ReasonsRecordType.Text = "Delete";
            //
            // labelControl1
            //
            this.labelControl1.Location = new Point(12, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new Size(100, 13);
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "Reason Record Types";
            //
            // labelControl2
            //
            this.labelControl2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.labelControl2.Location = new Point(12, 410);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new Size(40, 13);
            this.labelControl2.TabIndex = 4;
            this.labelControl2.Text = "Reasons";
            //
            // EditReasons
            //
            this.ClientSize = new Size(800, 440);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.deleteButton_ReasonsRecordType);
            this.Controls.Add(this.resetButton_ReasonsRecordType);
            this.Controls.Add(this.saveButton_ReasonsRecordType);
            this.Controls.Add(this.reasonsRecordTypeGridControl);
            this.Name = "EditReasons";
            this.Text = "Reason Record Types";
            ((ISupportInitialize)(this.gridView_ReasonListing)).EndInit();
            ((ISupportInitialize)(this.reasonsRecordTypeGridControl)).EndInit();
            ((ISupportInitialize)(this.gridView_ReasonsRecordTypes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
