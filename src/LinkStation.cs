/*
 * Two DevExpress dialogs. LinkStation lets the user type part of a station name, waits half a
 * second, loads every station through the data access layer, filters by case-insensitive substring
 * on a worker thread and binds the matches to the grid. Link returns the focused row as
 * SelectedStation with an OK result. The click handler and the async search share a
 * CancellationTokenSource and the _isSearching flag so that one search runs at a time and Clear or
 * disposal can stop a pending one. VentsimNoteRecoverRecords loads deleted records from a recovery
 * service when it opens and lets the user multi-select rows. It marks those rows for recovery,
 * sends them to the service and then reloads the list.
 */
namespace BralaNex
{
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;
    using DevExpress.XtraLayout;
    using DevExpress.XtraLayout.Utils;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Linq;
    using System.Numerics;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraPrintingLinks;
    using DevExpress.XtraRichEdit.Layout;
    using DevExpress.XtraRichEdit.Layout.Engine;
    using DevExpress.XtraRichEdit.Utils;
    using NPOI.OpenXmlFormats;
    using NPOI.OpenXmlFormats.Dml.Chart;
    using BralaNex.ColumnEditors;
    using BralaNex.DataAccess;
    using BralaNex.EditForms;
    using BralaNex.Model;
    using BralaNex.Utils;

    /// <summary>
    /// Dialog for searching the stations and choosing one to link.
    /// </summary>
    public class LinkStation : VentsimNotesForm
    {
        /// <summary>
        /// Replaced on each search. A running search reads its token once at the start, so
        /// cancelling the current source stops the search that created it.
        /// </summary>
        private CancellationTokenSource _searchCancellation;
        /// <summary>
        /// Set on the UI thread when a search starts and cleared only in the search's final
        /// BeginInvoke, so Search clicks before that reset are ignored.
        /// </summary>
        private bool _isSearching;
        private StationDataModel _selectedStation;
        private static readonly string[] ColumnFieldNames;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraGrid.GridControl gcSetup;
        private GridView grdSetup;
        private SimpleButton btnLink;
        private SimpleButton btnCancel;
        private SimpleButton btnRefresh;
        private LabelControl lblStation;
        private LabelControl lblVentilation;
        private LabelControl lblEvent;
        private LookUpEdit lkpStation;
        private LookUpEdit lkpVentilation;
        private LookUpEdit lkpEvent;
        private SimpleButton btnSearch;
        private SimpleButton btnClear;
        private LabelControl lblSearchStatus;

        /// <summary>
        /// Holds the row chosen by Link. It can be null when no grid row was focused, and only
        /// non-null choices are logged.
        /// </summary>
        public StationDataModel SelectedStation
        {
            get => _selectedStation;
            set
            {
                _selectedStation = value;
                if (_selectedStation != null)
                {
                    Logger.Info($"Selected station: {_selectedStation.StationName} (ID: {_selectedStation.Id})");
                }
            }
        }

        /// <summary>
        /// Runs with no data access. Text and Size are set after InitializeComponent has run
        /// through the chained constructor.
        /// </summary>
        public LinkStation() : this(null, null)
        {
            this.Text = "Link Station";
            this.Size = new Size(1100, 600);
        }

        public LinkStation(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups) : base(notesDataAccess, ventsimNoteLookups)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only logs. The grid is filled by searching, not on load, so Refresh leaves the grid
        /// contents unchanged.
        /// </summary>
        protected override async Task LoadDataAsync()
        {
            this.UseWaitCursor = true;
            try
            {
                Logger.Debug("LinkStation form loading completed");
            }
            catch (Exception ex)
            {
                var msg = "Failed to load initial data for Link Station form.";
                Logger.Error(ex, msg);
                ShowError(msg, ex);
            }
            finally
            {
                // This runs on every path, so the wait cursor is always cleared.
                this.UseWaitCursor = false;
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            PerformSearch();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            ClearSearch();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            _ = LoadDataAsync();
        }

        private void btnLink_Click(object sender, EventArgs e)
        {
            // GetFocusedRow gives the bound StationDataModel, or null when nothing is focused. OK
            // is returned either way, so callers must check SelectedStation for null.
            SelectedStation = grdSetup.GetFocusedRow() as StationDataModel;
            DialogResult = DialogResult.OK;
        }

        private void PerformSearch()
        {
            // Blank or whitespace text never starts a search, and a search in flight blocks a new
            // one until its UI reset has run.
            if (_isSearching || string.IsNullOrWhiteSpace(lkpStation.Text))
                return;

            _isSearching = true;
            // The earlier token is cancelled before the new source replaces it, so a leftover
            // search stops at its next cancellation check.
            _searchCancellation?.Cancel();
            _searchCancellation = new CancellationTokenSource();

            // Update UI
            lblSearchStatus.Text = "Searching...";
            // Search, input and Clear stay disabled until the finally block of PerformSearchAsync
            // turns them back on.
            btnSearch.Enabled = false;
            lkpStation.Enabled = false;
            btnClear.Enabled = false;
            UseWaitCursor = true;

            // Debounced search
            _ = PerformSearchAsync(); // Fire and forget
        }

        private async Task PerformSearchAsync()
        {
            // Read once, so a later replacement of _searchCancellation does not affect this run.
            var cancellationToken = _searchCancellation.Token;
            try
            {
                // Debounce delay
                await Task.Delay(500, cancellationToken);

                if (cancellationToken.IsCancellationRequested) return;

                var allStationsDto = await DataAccess.GetAllStations();

                // A null result becomes an empty list, so the grid shows 0 stations instead of
                // failing. Sorting by name fixes the row order the filter keeps.
                var allStations = (allStationsDto ?? new List<StationDataModel>())
                    .OrderBy(s => s.StationName)
                    .ToList();

                var searchTerm = lkpStation.Text.Trim();
                List<StationDataModel> filteredStations = allStations;

                if (!string.IsNullOrEmpty(searchTerm))
                {
                    // Example: the term "sh" matches "Shaft A" and "Main shaft" because case is
                    // ignored. Stations with a null name are skipped.
                    filteredStations = await Task.Run(() =>
                    {
                        if (cancellationToken.IsCancellationRequested) return new List<StationDataModel>();
                        return allStations.Where(s =>
                            s.StationName != null &&
                            s.StationName.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0
                        ).ToList();
                    }, cancellationToken);
                }

                // A cancel that arrives after filtering still keeps the grid from being replaced.
                if (!cancellationToken.IsCancellationRequested)
                {
                    // Update UI on main thread
                    BeginInvoke(new Action(() =>
                    {
                        // Null is set before the new list so the grid drops its old binding.
                        // Attributes are applied after binding so they reach the new columns.
                        gcSetup.DataSource = null;
                        gcSetup.DataSource = filteredStations;
                        grdSetup.ApplyCustomGridAttributes();
                        lblSearchStatus.Text = $"Showing {filteredStations.Count} station(s)";
                    }));
                }
            }
            catch (OperationCanceledException)
            {
                // Search was cancelled, do nothing
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error during station search");
                // BeginInvoke needs a window handle, so the error is shown only while the form
                // still has one.
                if (IsHandleCreated) BeginInvoke(new Action(() =>
                {
                    lblSearchStatus.Text = "Error searching";
                    ShowError("Search failed", ex);
                }));
            }
            finally
            {
                // Reset UI
                if (IsHandleCreated) BeginInvoke(new Action(() =>
                {
                    // Runs on the UI thread, so the flag and controls are reset on the same thread
                    // that set them.
                    _isSearching = false;
                    btnSearch.Enabled = true;
                    lkpStation.Enabled = true;
                    btnClear.Enabled = true;
                    UseWaitCursor = false;
                }));
            }
        }

        private void ClearSearch()
        {
            lkpStation.EditValue = null;
            gcSetup.DataSource = null;
            lblSearchStatus.Text = "Enter a search term and click Search";
            _searchCancellation?.Cancel();
        }

        /// <summary>
        /// Cancel runs before Dispose, so a search waiting on the token ends through its
        /// cancellation path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _searchCancellation?.Cancel();
                _searchCancellation?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Link is the AcceptButton, so Enter links the focused row. Cancel is both the
        /// CancelButton and carries DialogResult.Cancel, so Esc or a click closes the dialog with
        /// no selection. The Standard text style on lkpStation lets the user type free text, which
        /// becomes the search term. No code in this class reads the ventilation and event lookups.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            gcSetup = new DevExpress.XtraGrid.GridControl();
            grdSetup = new GridView();
            btnLink = new SimpleButton();
            btnCancel = new SimpleButton();
            btnRefresh = new SimpleButton();
            lblStation = new LabelControl();
            lblVentilation = new LabelControl();
            lblEvent = new LabelControl();
            lkpStation = new LookUpEdit();
            lkpVentilation = new LookUpEdit();
            lkpEvent = new LookUpEdit();
            btnSearch = new SimpleButton();
            btnClear = new SimpleButton();
            lblSearchStatus = new LabelControl();
            ((ISupportInitialize)gcSetup).BeginInit();
            ((ISupportInitialize)grdSetup).BeginInit();
            ((ISupportInitialize)lkpStation.Properties).BeginInit();
            ((ISupportInitialize)lkpVentilation.Properties).BeginInit();
            ((ISupportInitialize)lkpEvent.Properties).BeginInit();
            SuspendLayout();
            // 
            // lblStation
            // 
            lblStation.Location = new System.Drawing.Point(12, 15);
            lblStation.Name = "lblStation";
            lblStation.Text = "Station:";
            // 
            // lkpStation
            // 
            lkpStation.Location = new System.Drawing.Point(90, 12);
            lkpStation.Name = "lkpStation";
            lkpStation.Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo));
            lkpStation.Properties.TextEditStyle = TextEditStyles.Standard;
            lkpStation.Size = new System.Drawing.Size(300, 20);
            lkpStation.TabIndex = 0;
            // 
            // btnSearch
            // 
            btnSearch.Location = new System.Drawing.Point(400, 10);
            btnSearch.Name = "btnSearch";
            btnSearch.Size = new System.Drawing.Size(90, 23);
            btnSearch.TabIndex = 1;
            btnSearch.Text = "Search";
            btnSearch.Click += btnSearch_Click;
            // 
            // btnClear
            // 
            btnClear.Location = new System.Drawing.Point(496, 10);
            btnClear.Name = "btnClear";
            btnClear.Size = new System.Drawing.Size(90, 23);
            btnClear.TabIndex = 2;
            btnClear.Text = "Clear";
            btnClear.Click += btnClear_Click;
            // 
            // lblSearchStatus
            // 
            lblSearchStatus.Location = new System.Drawing.Point(600, 15);
            lblSearchStatus.Name = "lblSearchStatus";
            lblSearchStatus.Text = "Enter a search term and click Search";
            // 
            // lblVentilation
            // 
            lblVentilation.Location = new System.Drawing.Point(12, 41);
            lblVentilation.Name = "lblVentilation";
            lblVentilation.Text = "Ventilation:";
            // 
            // lkpVentilation
            // 
            lkpVentilation.Location = new System.Drawing.Point(90, 38);
            lkpVentilation.Name = "lkpVentilation";
            lkpVentilation.Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo));
            lkpVentilation.Size = new System.Drawing.Size(300, 20);
            lkpVentilation.TabIndex = 3;
            // 
            // lblEvent
            // 
            lblEvent.Location = new System.Drawing.Point(12, 67);
            lblEvent.Name = "lblEvent";
            lblEvent.Text = "Event:";
            // 
            // lkpEvent
            // 
            lkpEvent.Location = new System.Drawing.Point(90, 64);
            lkpEvent.Name = "lkpEvent";
            lkpEvent.Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo));
            lkpEvent.Size = new System.Drawing.Size(300, 20);
            lkpEvent.TabIndex = 4;
            // 
            // gcSetup
            // 
            gcSetup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gcSetup.Location = new System.Drawing.Point(12, 96);
            gcSetup.MainView = grdSetup;
            gcSetup.Name = "gcSetup";
            gcSetup.Size = new System.Drawing.Size(1076, 450);
            gcSetup.TabIndex = 5;
            gcSetup.ViewCollection.AddRange(new BaseView[] { grdSetup });
            // 
            // grdSetup
            // 
            grdSetup.GridControl = gcSetup;
            grdSetup.Name = "grdSetup";
            grdSetup.OptionsBehavior.Editable = false;
            grdSetup.OptionsView.ShowGroupPanel = false;
            // 
            // btnRefresh
            // 
            btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnRefresh.Location = new System.Drawing.Point(12, 560);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new System.Drawing.Size(90, 23);
            btnRefresh.TabIndex = 6;
            btnRefresh.Text = "Refresh";
            btnRefresh.Click += btnRefresh_Click;
            // 
            // btnLink
            // 
            btnLink.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnLink.Location = new System.Drawing.Point(902, 560);
            btnLink.Name = "btnLink";
            btnLink.Size = new System.Drawing.Size(90, 23);
            btnLink.TabIndex = 7;
            btnLink.Text = "Link";
            btnLink.Click += btnLink_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(998, 560);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(90, 23);
            btnCancel.TabIndex = 8;
            btnCancel.Text = "Cancel";
            // 
            // LinkStation
            // 
            AcceptButton = btnLink;
            CancelButton = btnCancel;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(1100, 600);
            Controls.Add(lblStation);
            Controls.Add(lkpStation);
            Controls.Add(btnSearch);
            Controls.Add(btnClear);
            Controls.Add(lblSearchStatus);
            Controls.Add(lblVentilation);
            Controls.Add(lkpVentilation);
            Controls.Add(lblEvent);
            Controls.Add(lkpEvent);
            Controls.Add(gcSetup);
            Controls.Add(btnRefresh);
            Controls.Add(btnLink);
            Controls.Add(btnCancel);
            Name = "LinkStation";
            Text = "Link Station";
            ((ISupportInitialize)gcSetup).EndInit();
            ((ISupportInitialize)grdSetup).EndInit();
            ((ISupportInitialize)lkpStation.Properties).EndInit();
            ((ISupportInitialize)lkpVentilation.Properties).EndInit();
            ((ISupportInitialize)lkpEvent.Properties).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }

    /// <summary>
    /// Lists deleted records and sends the rows the user selects to DeletedItemsRecoveryService,
    /// then reloads the list.
    /// </summary>
    public class VentsimNoteRecoverRecords : Form
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created in the constructor after InitializeComponent and set as the grid's source on
        /// each reload.
        /// </summary>
        protected readonly BindingSource BindingSource;
        private BindingList<DeletedRecordRecoveryRow> _deletedRecords;
        protected DataGridValidationHelper ValidationHelper;
        private readonly ProgressController _progressController;
        private DeletedItemsRecoveryService _recoveryService;
        private System.ComponentModel.IContainer components;
        private SimpleButton btnRecover;
        private DevExpress.XtraGrid.GridControl gcResults;
        private GridView grdResults;
        private SimpleButton btnRefresh;
        private LabelControl lblInfo;

        public VentsimNoteRecoverRecords() : this(null)
        {
            this.Text = "Recover Records";
            this.Size = new Size(800, 600);
        }

        /// <summary>
        /// The two grid handlers mark every row valid and ignore invalid-row errors, so validation
        /// never stops the user from moving between rows or selecting them.
        /// </summary>
        public VentsimNoteRecoverRecords(INotesDataAccess notesDataAccess)
        {
            InitializeComponent();
            BindingSource = new BindingSource();
            _recoveryService = new DeletedItemsRecoveryService(notesDataAccess);
            grdResults.InvalidRowException += (s, e) => e.ExceptionMode = ExceptionMode.Ignore;
            grdResults.ValidateRow += (s, e) => e.Valid = true;
        }

        private async void BtnRecover_Click(object sender, EventArgs e)
        {
            // Example: with 3 of 10 rows selected, the prompt asks to recover 3 record(s). With
            // none selected, nothing reaches the service.
            if (grdResults.SelectedRowsCount == 0)
            {
                MessageBox.Show("Please select at least one record to recover.", "No Selection", 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var confirmation = MessageBox.Show(
                $"Are you sure you want to recover {grdResults.SelectedRowsCount} record(s)?", 
                "Confirm Recovery", 
                MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question);

            if (confirmation != DialogResult.Yes)
                return;

            await RecoverDeletedRecordsAsync();
        }

        protected void SetFormatting()
        {
            grdResults.ApplyCustomGridAttributes();
        }

        /// <summary>
        /// Formatting runs after binding so that grid attributes reach the columns created from the
        /// new list.
        /// </summary>
        private void UpdateBindingSource()
        {
            BindingSource.DataSource = _deletedRecords;
            gcResults.DataSource = BindingSource;
            SetFormatting();
        }

        /// <summary>
        /// Called on Load, on Refresh and after each recovery. Errors are logged and shown in a
        /// message box rather than thrown, which suits the callers that do not await it.
        /// </summary>
        protected async Task LoadDataAsync()
        {
            try
            {
                UseWaitCursor = true;
                _deletedRecords = await _recoveryService.GetDeletedRecordsAsync();
                UpdateBindingSource();
                Logger.Info("Recovery list refresh completed.");
            }
            catch (Exception ex)
            {
                var message = "Failed to refresh recovery list.";
                Logger.Error(ex, message);
                MessageBox.Show($"{message}\n\n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        private async Task RecoverDeletedRecordsAsync()
        {
            try
            {
                UseWaitCursor = true;
                var selectedRows = new List<DeletedRecordRecoveryRow>();
                // Walks row handles from 0 to RowCount-1 and keeps only the selected ones. The as
                // cast gives null for rows that are not DeletedRecordRecoveryRow, and those nulls
                // are dropped below.
                for (int i = 0; i < grdResults.RowCount; i++)
                {
                    if (grdResults.IsRowSelected(i))
                    {
                        selectedRows.Add(grdResults.GetRow(i) as DeletedRecordRecoveryRow);
                    }
                }

                var validSelectedRows = selectedRows.Where(i => i != null).ToList();

                // The grid is read-only, so the selection is what marks the rows to recover.
                validSelectedRows.ForEach(r => r.Recover = true);
                // Only the selected rows, in a new list, go to the service, not the whole
                // _deletedRecords list.
                var result = await _recoveryService.RecoverRecordsAsync(new BindingList<DeletedRecordRecoveryRow>(validSelectedRows));
                HandleRecoveryCompleted(result);
            }
            catch (Exception ex)
            {
                var message = "Recover operation failed";
                Logger.Error(ex, message);
                MessageBox.Show($"{message}\n\n{ex.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                UseWaitCursor = false;
                _progressController?.CloseProgress();
            }
        }

        private void HandleRecoveryCompleted(DeletedItemsRecoveryResult result)
        {
            Logger.Info("Recovery completed.");
            MessageBox.Show("Recovery completed.", "Recovery Complete",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Reloads without awaiting, so the grid shows the service's state after recovery once
            // the message is closed.
            _ = LoadDataAsync();
        }

        private async void VentsimNoteRecoverRecords_Load(object sender, EventArgs e)
        {
            await LoadDataAsync();
        }

        private void BtnRefresh_Click(object sender, EventArgs e)
        {
            _ = LoadDataAsync();
        }

        #region Disposal

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Logger.Info("***************** Disposing ");

                components?.Dispose();
                BindingSource?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            btnRecover = new SimpleButton();
            gcResults = new DevExpress.XtraGrid.GridControl();
            grdResults = new GridView();
            btnRefresh = new SimpleButton();
            lblInfo = new LabelControl();
            ((ISupportInitialize)gcResults).BeginInit();
            ((ISupportInitialize)grdResults).BeginInit();
            SuspendLayout();
            // 
            // btnRecover
            // 
            btnRecover.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnRecover.Location = new System.Drawing.Point(692, 565);
            btnRecover.Name = "btnRecover";
            btnRecover.Size = new System.Drawing.Size(96, 23);
            btnRecover.TabIndex = 2;
            btnRecover.Text = "Recover";
            btnRecover.Click += BtnRecover_Click;
            // 
            // gcResults
            // 
            gcResults.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            gcResults.Location = new System.Drawing.Point(12, 34);
            gcResults.MainView = grdResults;
            gcResults.Name = "gcResults";
            gcResults.Size = new System.Drawing.Size(776, 522);
            gcResults.TabIndex = 0;
            gcResults.ViewCollection.AddRange(new BaseView[] { grdResults });
            // 
            // grdResults
            // 
            grdResults.GridControl = gcResults;
            grdResults.Name = "grdResults";
            grdResults.OptionsBehavior.Editable = false;
            grdResults.OptionsSelection.MultiSelect = true;
            grdResults.OptionsView.ShowGroupPanel = false;
            // 
            // btnRefresh
            // 
            btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnRefresh.Location = new System.Drawing.Point(12, 565);
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Size = new System.Drawing.Size(96, 23);
            btnRefresh.TabIndex = 1;
            btnRefresh.Text = "Refresh";
            btnRefresh.Click += BtnRefresh_Click;
            // 
            // lblInfo
            // 
            lblInfo.Location = new System.Drawing.Point(12, 12);
            lblInfo.Name = "lblInfo";
            lblInfo.Text = "Select the deleted records to recover";
            // 
            // VentsimNoteRecoverRecords
            // 
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new System.Drawing.Size(800, 600);
            Controls.Add(lblInfo);
            Controls.Add(gcResults);
            Controls.Add(btnRefresh);
            Controls.Add(btnRecover);
            Name = "VentsimNoteRecoverRecords";
            Text = "Recover Records";
            Load += VentsimNoteRecoverRecords_Load;
            ((ISupportInitialize)gcResults).EndInit();
            ((ISupportInitialize)grdResults).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
