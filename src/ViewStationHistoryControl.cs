/*
 * Shows one station's history report in a grid and lets the user filter, reload, edit and copy its
 * rows. Initialize stores the data access, lookups and station id, fills the edited-by lookup and
 * runs the first load. Search, the edit dialog and RefreshData all go through LoadDataAsync, which
 * stops loads from overlapping. It calls LoadHistoryAsync, which builds the filter from the date
 * and user editors, sets the result as BindingSource's data source and refreshes the grid view.
 * The edit button column opens EditRecords for the focused row, and the context menu copies the
 * focused row's visible cell values to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using NLog;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex
{
    /// <summary>
    /// Control for viewing and filtering station history records with associated notes
    /// </summary>
    public partial class ViewStationHistoryControl : UserControl
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Protected Fields

        /// <summary>
        /// Holds the report rows. Its DataSource is set to the row type before each fetch and
        /// replaced by the fetched rows afterwards.
        /// </summary>
        protected readonly BindingSource BindingSource = new BindingSource();
        protected VentsimNoteLookups Lookups;
        protected INotesDataAccess DataAccess;

        private readonly ProgressController _progressController;
        /// <summary>
        /// Replaced on each load. Cancelling it marks the load in flight as stale, and Dispose
        /// cancels and disposes the last one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set for the whole of LoadDataAsync, so a call made while a load is running returns false
        /// at once instead of starting another.
        /// </summary>
        private bool _isDataLoading = false;
        /// <summary>
        /// Editor for the unbound first column. Its button click opens the focused record for
        /// editing.
        /// </summary>
        private readonly RepositoryItemButtonEdit _editButton = new RepositoryItemButtonEdit();
        /// <summary>
        /// Set by Initialize and sent as the station filter in every history query.
        /// </summary>
        private int _stationId;
        #endregion

        #region Constructor

        public ViewStationHistoryControl()
        {
            InitializeComponent();
            _progressController = new ProgressController(this);
            // Must run after InitializeComponent, because it hooks events on the designer-created
            // grid and buttons and adds a column to the grid.
            SetupGridView();
            
            // Add context menu for copying row data
            var copyMenuItem = new ToolStripMenuItem("Copy Row Data", null, (s, e) => CopyRowData());
            var contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add(copyMenuItem);
            // Right-clicking a data row focuses it first in gridViewHistory_MouseDown, so the menu
            // copies the row under the mouse.
            gridViewHistory.GridControl.ContextMenuStrip = contextMenu;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize the control with data access and lookups
        /// </summary>
        /// <param name="dataAccess">Data access service</param>
        /// <param name="lookups">Ventsim note lookups</param>
        /// <param name="stationId">Station ID to view history for</param>
        /// <param name="stationName">Station name for display</param>
        public async Task Initialize(INotesDataAccess dataAccess, VentsimNoteLookups lookups, int stationId, string stationName)
        {
            DataAccess = dataAccess;
            Lookups = lookups;
            _stationId = stationId;
            // Awaited before the first load, so the edited-by editor is filled before
            // LoadHistoryAsync reads its value as the RecordedBy filter.
            await Lookups.PrepareLookup(DataAccess.GetAllUsers, cbEditedBy, "Id", "Name");

            await LoadDataAsync();
        }

        /// <summary>
        /// Refresh data based on current filters
        /// </summary>
        public async Task RefreshData()
        {
            // Gives no result; if a load is already running, this call does nothing.
            await LoadDataAsync();
        }

        private void gridViewHistory_MouseDown(object sender, MouseEventArgs e)
        {
            // Handle right-click for context menu
            if (e.Button == MouseButtons.Right)
            {
                // Only hits on data rows, whose handles are zero or more, move the focus.
                // Elsewhere the menu acts on the row that was focused before.
                var hitInfo = gridViewHistory.CalcHitInfo(e.Location);
                if (hitInfo.RowHandle >= 0)
                {
                    gridViewHistory.FocusedRowHandle = hitInfo.RowHandle;
                }
            }
        }
        /// <summary>
        /// Event raised when sync status changes
        /// </summary>
        public event EventHandler SyncStatusChanged;

        #endregion

        #region Data Operations

        /// <summary>
        /// Returns true only when a load ran to the end. It returns false when no data access is
        /// set, when a load is already running, or when the load was cancelled or failed. Failures
        /// are logged and shown here, so callers never receive the exception.
        /// </summary>
        protected async Task<bool> LoadDataAsync()
        {
            if (DataAccess == null || _isDataLoading)
                return false;

            _isDataLoading = true;

            try
            {
                ShowLoadingIndicator();

                await LoadHistoryAsync();
                return true;
            }
            catch (OperationCanceledException)
            {
                Logger.Debug("History data load was cancelled");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to load history data");
                XtraMessageBox.Show($"Failed to load history data: {ex.Message}",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Cleared in finally on every path, including a caught error, so the next search
                // can load again.
                _isDataLoading = false;
                HideLoadingIndicator();
            }
            return false;
        }

        private async Task LoadHistoryAsync()
        {
            // Cancelling the previous source marks any earlier load as stale, so its result is
            // discarded at the IsCancellationRequested check and cannot overwrite newer data. The
            // token is checked after the fetch but is not passed to GetHistoryReport, so the
            // query itself always runs to completion.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            // Binding the row type empties the list but keeps the column schema, so old rows are
            // not shown while the fetch runs.
            BindingSource.DataSource = typeof(HistoryBaseRow);

            // An editor with no date reports DateTime.MinValue, which is taken as no bound and
            // sent as null.
            var fromDate = cuDateFrom.DateTime != DateTime.MinValue ? cuDateFrom.DateTime : (DateTime?)null;
            var toDate = cuDateTo.DateTime != DateTime.MinValue ? cuDateTo.DateTime : (DateTime?)null;

            // RecordedBy is null unless the edited-by editor holds a Guid, so clearing the
            // selection drops the user filter.
            var filterParams = new HistoryReportFilterParams
            {
                StationId = _stationId,
                RecordedBy = cbEditedBy.EditValue as Guid?,
                StartDate = fromDate,
                EndDate = toDate
            };
            
            // Every matching row comes in one call, one row per measurement.
            var resp = await DataAccess.GetHistoryReport(filterParams);

            if (cancellationToken.IsCancellationRequested)
                return;

            BindingSource.DataSource = resp;
            BindingSource.ResetBindings(false);

            gridViewHistory.RefreshData();
            // Runs after RefreshData so that column widths fit the content of the new rows.
            gridViewHistory.BestFitColumns();
        }

        #endregion
        
        private async void editButton_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // The grid is bound to the report's rows, so the focused row gives the record id; when
            // no row is focused the click does nothing.
            if (!(gridViewHistory.GetFocusedRow() is DataRowView row))
                return;
            // The RecordID cell is read by name and passed as text to GetRow. A null result ends
            // the click without opening the dialog.
            var record = await DataAccess.GetRow<RecordDataModel>(row[nameof(HistoryBaseRow.RecordID)].ToString());
            if (record == null)
                return;

            var editRecordForm = new EditRecords(DataAccess, Lookups, record);
            // Opening the dialog at the cursor places it next to the clicked button.
            editRecordForm.Location = Cursor.Position;
            // The record has a row per measurement, so the list is loaded again once it is saved.
            if (editRecordForm.ShowDialog(this) == DialogResult.OK)
                await LoadDataAsync();
        }

        #region UI Event Handlers

        /// <summary>
        /// The success message appears only when LoadDataAsync returns true. Load errors are
        /// already reported inside it, so this catch handles anything else.
        /// </summary>
        private async void btnSearch_Click(object sender, EventArgs e)
        {
            try
            {
                if (!await LoadDataAsync())
                    return;
                XtraMessageBox.Show("Data search completed successfully", "Search", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "Error in btnSearch_Click");
                XtraMessageBox.Show($"Search failed: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            try
            {
                // Clear search fields
                cbEditedBy.Text = "";
                // The range resets to the thirty days before today, up to and including today.
                cuDateFrom.DateTime = DateTime.Today.AddDays(-30);
                cuDateTo.DateTime = DateTime.Today;
                
                // Clear data
                BindingSource.DataSource = null;
                
                XtraMessageBox.Show("Search criteria and results cleared", "Clear", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, "Error in btnClear_Click");
                XtraMessageBox.Show($"Clear operation failed: {ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Grid Helper Methods

        /// <summary>
        /// Runs through InvokeIfRequired because LoadDataAsync may call it from code that follows
        /// an await. HideLoadingIndicator restores only the cursor.
        /// </summary>
        private void ShowLoadingIndicator()
        {
            this.InvokeIfRequired(() =>
            {
                this.Cursor = Cursors.WaitCursor;
                gridViewHistory.OptionsView.ShowFooter = false;
            });
        }

        private void HideLoadingIndicator()
        {
            this.InvokeIfRequired(() =>
            {
                this.Cursor = Cursors.Default;
            });
        }

        /// <summary>
        /// Called from another thread, it runs the action on the UI thread with Invoke and waits
        /// for it to finish. Otherwise it runs the action in place.
        /// </summary>
        private void InvokeIfRequired(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }

        /// <summary>
        /// Called once, from the constructor. A second call would subscribe every handler twice and
        /// insert a second edit column.
        /// </summary>
        private void SetupGridView()
        {
            // Make grid read-only - no editing allowed
            gridViewHistory.OptionsBehavior.Editable = false;
            gridViewHistory.OptionsBehavior.ReadOnly = false;
            _editButton.ButtonClick += editButton_ButtonClick;
            gridViewHistory.MouseDown += gridViewHistory_MouseDown;
            btnSearch.Click += btnSearch_Click;
            btnClear.Click += btnClear_Click;

            // The columns are made from the report's row, and the edit button goes first.
            BindingSource.DataSource = typeof(HistoryBaseRow);
            // ForceInitialize makes the grid build its columns from the row type now, so the edit
            // column can be inserted before them at index 0.
            gridControlHistory.ForceInitialize();
            // The column is unbound and holds no data. It only shows the button editor and keeps a
            // fixed width of 50.
            var editColumn = new GridColumn { FieldName = "Edit", Caption = " ", ColumnEdit = _editButton, UnboundDataType = typeof(object), Visible = true, Width = 50 };
            editColumn.OptionsColumn.FixedWidth = true;
            gridViewHistory.Columns.Insert(0, editColumn);

            // Customize display text
            gridViewHistory.CustomColumnDisplayText += (s, e) =>
            {
                // Columns whose names contain " Reading" keep their default text and skip the
                // action check.
                if (e.Column.FieldName.Contains(" Reading"))
                {
                    return;
                }
                    
                // The codes "I" and "U" are shown as words. Any other value keeps its default
                // text.
                if (e.Column.FieldName == "action")
                {
                    switch (e.Value)
                    {
                        case "I":
                            e.DisplayText = "Inserted";
                            break;
                        case "U":
                            e.DisplayText = "Updated";
                            break;
                    }
                    return;
                }
            };
        }

        #endregion

        /// <summary>
        /// Builds one "FieldName: value" line for each visible column, including the unbound edit
        /// column, and puts the whole text on the clipboard.
        /// </summary>
        private void CopyRowData()
        {
            DataRowView dataRow;
            try
            {
                // The "as" cast yields null rather than throwing when the focused row is not a
                // report row, and the values are read through FocusedRowHandle instead
                // of dataRow.
                dataRow = gridViewHistory.GetFocusedRow() as DataRowView;
            }
            catch 
            {
                XtraMessageBox.Show("No row selected.", "Copy Row Data", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (dataRow == null)
            {
                XtraMessageBox.Show("No row selected.", "Copy Row Data", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            StringBuilder rowData = new StringBuilder();
            foreach (GridColumn column in gridViewHistory.VisibleColumns)
            {
                // Values are read through the focused row handle by column. String concatenation
                // turns a null value into an empty string after the colon.
                rowData.AppendLine(column.FieldName + ": " + gridViewHistory.GetRowCellValue(gridViewHistory.FocusedRowHandle, column));
            }

            Clipboard.SetText(rowData.ToString());
            XtraMessageBox.Show("Row data copied to clipboard.", "Copy Row Data", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Cancels any load still waiting so its result is dropped, then disposes the token source
        /// and progress controller before the base control disposes itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                _progressController?.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
