/*
 * Runs a paged, filtered history report in a grid and opens the chosen record in a form.
 * Initialize must be called first: it stores the data access and lookups, fills the filter
 * lookups, then runs the first search. Each search reads the filter controls, fetches the whole
 * report into _historyTable and shows page 0. Paging only slices that stored table, so only
 * Search, Clear and a saved edit query the data access again. The grid's edit button, a
 * double-click and New all open the record through LoadSelectedRecordInMainFormAsync.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using NLog;
using System;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex
{
    public partial class ViewHistoryControl : UserControl
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        protected readonly BindingSource BindingSource;
        private readonly ProgressController _progressController;
        /// <summary>
        /// Replaced at the start of every search; the previous source is cancelled and disposed
        /// first.
        /// </summary>
        private CancellationTokenSource? _searchCancellationSource;
        /// <summary>
        /// Set while a search awaits its report, so a click during that wait does not start a
        /// second query.
        /// </summary>
        private bool _searchInProgress;
        protected VentsimNoteLookups Lookups;
        protected INotesDataAccess? DataAccess;
        private readonly RepositoryItemButtonEdit _openFormButton;
        private EventHandler? _syncStatusChanged;
        /// <summary>
        /// Rows per page; ShowPage slices _historyTable into blocks of this many rows.
        /// </summary>
        private const int PageSize = 100;
        /// <summary>
        /// The full result of the last search, kept so that paging needs no new query; null until
        /// the first search finishes.
        /// </summary>
        private DataTable? _historyTable;
        /// <summary>
        /// Zero-based index of the page on show, always clamped by ShowPage to the pages that
        /// exist.
        /// </summary>
        private int _pageIndex;

        private System.ComponentModel.IContainer components;
        private SimpleButton btnSearch;
        private LabelControl labelControl1;
        private LookUpEdit lookUpEdit1;
        private CheckEdit checkEdit1;
        private CheckEdit checkEdit2;
        private CheckEdit checkEdit3;
        private CheckEdit checkEdit4;
        private CheckEdit checkEdit5;
        private LabelControl labelControl2;
        private SimpleButton btnPreviousPage;
        private SimpleButton btnNextPage;
        private SimpleButton simpleButton1;
        private SimpleButton simpleButton2;
        private SimpleButton simpleButton3;
        private SimpleButton simpleButton4;
        private SimpleButton simpleButton5;
        private SimpleButton simpleButton6;
        private LabelControl labelControl3;
        private LabelControl labelControl4;
        private LabelControl labelControl5;
        private LabelControl labelControl6;
        private LabelControl labelControl7;
        private LabelControl labelControl8;
        private LabelControl labelControl9;
        private LabelControl lblStatus;
        private LookUpEdit lookUpEdit2;
        private LookUpEdit lookUpEdit3;
        private LookUpEdit lookUpEdit4;
        private LookUpEdit lookUpEdit5;
        private LookUpEdit lookUpEdit6;
        private DateEdit dateEditFromDate;
        private DateEdit dateEditToDate;
        private LookUpEdit lookUpEdit7;
        private SimpleButton simpleButton7;
        public GridControl gridControlHistory;
        public GridView gridViewHistory;

        public ViewHistoryControl()
        {
            InitializeComponent();

            _progressController = new ProgressController(this);

            // One button editor shared by the unbound Edit column, which ShowPage creates again
            // for every page.
            _openFormButton = new RepositoryItemButtonEdit();
            _openFormButton.Buttons.Clear();

            var editButton = new EditorButton(ButtonPredefines.Glyph)
            {
                ToolTip = "Edit Record",
                Caption = "Edit Record",
                Width = 20,
                Image = Properties.Resources.NoteOpen_icon,
                ImageOptions = { Location = DevExpress.XtraEditors.ImageLocation.MiddleCenter }
            };

            _openFormButton.Buttons.Add(editButton);
            // Opens the focused row, so the edit button acts on the row it sits in once the grid
            // has focused that row.
            _openFormButton.ButtonPressed += async (s, e) => await LoadSelectedRecordInMainFormAsync(EditRecords.Edit);

            BindingSource = new();
            gridControlHistory.DataSource = BindingSource;
            gridViewHistory.OptionsNavigation.EnterMoveNextColumn = true;
            gridViewHistory.OptionsView.BestFitMode = GridBestFitMode.Fast;
            gridControlHistory.DoubleClick += gridViewHistory_DoubleClick;

            btnSearch.Click += async (s, e) => await RefreshData();
            simpleButton7.Click += async (s, e) => await ClearFiltersAsync();
            btnNew.Click += async (s, e) => await CreateNewRecordAsync();
            // Either button may pass an index outside the range; ShowPage clamps it.
            btnPreviousPage.Click += (s, e) => ShowPage(_pageIndex - 1);
            btnNextPage.Click += (s, e) => ShowPage(_pageIndex + 1);
            foreach (var pageButton in PageButtons)
                pageButton.Click += (s, e) => ShowPage(int.Parse(((Control)s).Text) - 1);

            DoubleBuffered = true;
        }

        public async Task Initialize(INotesDataAccess dataAccess, VentsimNoteLookups lookups)
        {
            // SearchHistoryAsync and RefreshLookupControls use DataAccess without null checks, so
            // it must be set before either runs.
            DataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            Lookups = lookups ?? throw new ArgumentNullException(nameof(lookups));

            btnNextPage.Image = Properties.Resources.DataNavigator_Next_16x16;
            btnPreviousPage.Image = Properties.Resources.DataNavigator_Prev_16x16;

            // Lookups are filled first, because the search that follows reads their values as
            // filters.
            await RefreshLookupControls();
            await RefreshData();
        }

        public async Task RefreshData() => await LoadDataAsync();

        public event EventHandler? SyncStatusChanged
        {
            add { _syncStatusChanged += value; }
            remove { _syncStatusChanged -= value; }
        }

        /// <summary>
        /// SearchHistoryAsync reports its own errors in a message box; this catch handles what
        /// escapes it, such as logging failures.
        /// </summary>
        protected async Task LoadDataAsync()
        {
            try
            {
                Logger.Debug("Loading history data...");

                await SearchHistoryAsync();

                // BindingSource holds only the page on show, so this logs at most PageSize rows,
                // not the report's total.
                Logger.Debug("History data loaded successfully: {0} rows", BindingSource.Count);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error loading history data");
                XtraMessageBox.Show("Error loading data: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async Task SearchHistoryAsync()
        {
            // A request made during a search is dropped, not queued, so the filters it saw are not
            // searched.
            if (_searchInProgress)
            {
                Logger.Info("Search operation already in progress, skipping concurrent request");
                return;
            }

            try
            {
                _progressController.ShowProgress("Searching...");

                var filterParams = GetCurrentReportFilterParameters();

                _searchCancellationSource?.Cancel();
                _searchCancellationSource?.Dispose();
                _searchCancellationSource = new CancellationTokenSource();
                var cancellationToken = _searchCancellationSource.Token;

                // The flag is set only after the old source is replaced; the finally block clears
                // it on every path out, early returns included.
                _searchInProgress = true;
          
                if (cancellationToken.IsCancellationRequested)
                    return;

                var dataTable = await DataAccess.GetHistoryReport(filterParams);

                // If the source was cancelled while the report loaded, the result is dropped and
                // the grid keeps its last page.
                if (cancellationToken.IsCancellationRequested)
                    return;

                if (gridViewHistory != null)
                {
                    _historyTable = dataTable;
                    // Each new search goes back to the first page.
                    ShowPage(0);
                }
          
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error searching history data: {ex.Message}", 
                    "Search Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after every return or error, so the progress display does not stay open.
                _searchInProgress = false;
               
                _progressController.CloseProgress();
            }
        }

        private async Task EditSelectedRecordAsync()
        {
            await LoadSelectedRecordInMainFormAsync(EditRecords.Edit);
        }

        private async Task CreateNewRecordAsync()
        {
            await LoadSelectedRecordInMainFormAsync(EditRecords.New);
        }

        private async void gridViewHistory_DoubleClick(object? sender, EventArgs e)
        {
            await EditSelectedRecordAsync();
        }

        /// <summary>
        /// Built again on each read; the array order is the order of the page numbers they show.
        /// </summary>
        private SimpleButton[] PageButtons => new[] { simpleButton1, simpleButton2, simpleButton3, simpleButton4, simpleButton5, simpleButton6 };

        /// <summary>
        /// Shows one page of the report: the page buttons number the pages around it.
        /// </summary>
        private void ShowPage(int pageIndex)
        {
            if (_historyTable == null)
                return;
            // Ceiling division with at least one page: 250 rows give (250 + 99) / 100 = 3 pages,
            // and an empty report gives 1 page, shown as "Page 1 of 1 (0 rows)" with both arrows
            // disabled.
            var pageCount = Math.Max(1, (_historyTable.Rows.Count + PageSize - 1) / PageSize);
            _pageIndex = Math.Max(0, Math.Min(pageIndex, pageCount - 1));
            // Clone copies only the schema; ImportRow then copies this page's rows into it, so the
            // grid never binds to the full table.
            var page = _historyTable.Clone();
            foreach (var row in _historyTable.Rows.Cast<DataRow>().Skip(_pageIndex * PageSize).Take(PageSize))
                page.ImportRow(row);

            // The columns are made again from the report, whose optional columns follow the
            // filter's Include switches, and the edit button goes first.
            gridViewHistory.Columns.Clear();
            // The data source is swapped only after the columns are cleared, so the columns built
            // again match the new page.
            BindingSource.DataSource = page;
            // Unbound, so it holds no data; it only carries the button editor.
            var editColumn = new GridColumn { FieldName = "Edit", Caption = " ", ColumnEdit = _openFormButton, UnboundDataType = typeof(object), Visible = true, Width = 40 };
            editColumn.OptionsColumn.FixedWidth = true;
            gridViewHistory.Columns.Insert(0, editColumn);

            // This column may be missing from the report, so it is hidden only when found.
            if (gridViewHistory.Columns["ConvertedRecordPdf"] != null)
                gridViewHistory.Columns["ConvertedRecordPdf"].Visible = false;

            var pageButtons = PageButtons;
            // Centres the six buttons on the current page where possible: with 10 pages and index
            // 7, first = min(7 - 3, 10 - 6) = 4, so the buttons show 5 to 10; at index 2, min(-1,
            // 4) is clamped to 0, showing 1 to 6.
            var first = Math.Max(0, Math.Min(_pageIndex - pageButtons.Length / 2, pageCount - pageButtons.Length));
            for (var i = 0; i < pageButtons.Length; i++)
            {
                pageButtons[i].Text = (first + i + 1).ToString();
                // With fewer pages than buttons, first is 0 and the extra buttons are hidden; with
                // 3 pages, buttons 4 to 6 disappear.
                pageButtons[i].Visible = first + i < pageCount;
                // The current page's button is disabled, which marks it among the others.
                pageButtons[i].Enabled = first + i != _pageIndex;
            }
            btnPreviousPage.Enabled = _pageIndex > 0;
            btnNextPage.Enabled = _pageIndex < pageCount - 1;
            lblStatus.Text = $"Page {_pageIndex + 1} of {pageCount} ({_historyTable.Rows.Count} rows)";
        }

        /// <summary>
        /// Fills the filter lookups; an empty choice leaves that filter off.
        /// </summary>
        private async Task RefreshLookupControls()
        {
            // Each lookup's first field name is what the filter reads back as its value.
            await Lookups.PrepareLookup(DataAccess!.GetAllStations, lookUpEdit1, "Id", "StationName");
            await Lookups.PrepareLookup(DataAccess.GetAllMines, lookUpEdit2, "Id", "Name");
            await Lookups.PrepareLookup(DataAccess.GetAllGroups, lookUpEdit3, "Id", "Name");
            await Lookups.PrepareLookup(DataAccess.GetAllLevels, lookUpEdit4, "Id", "Name");
            await Lookups.PrepareLookup(DataAccess.GetAllReasons, lookUpEdit5, "Id", "Name");
            // Site status keys on the text itself, which is why the filter reads it as a string.
            await Lookups.PrepareLookup(DataAccess.GetAllSiteStatuses, lookUpEdit6, "Status", "Status");
            await Lookups.PrepareLookup(DataAccess.GetAllUsers, lookUpEdit7, "Id", "Name");
        }

        /// <summary>
        /// The filters as the controls show them: the dates take whole days, and the ticked boxes
        /// keep their optional columns.
        /// </summary>
        private HistoryReportFilterParams GetCurrentReportFilterParameters() => new HistoryReportFilterParams
        {
            StationId = lookUpEdit1.EditValue as int?,
            MineId = lookUpEdit2.EditValue as int?,
            GroupId = lookUpEdit3.EditValue as Guid?,
            LevelId = lookUpEdit4.EditValue as Guid?,
            ReasonId = lookUpEdit5.EditValue as int?,
            SiteStatus = lookUpEdit6.EditValue as string,
            RecordedBy = lookUpEdit7.EditValue as Guid?,
            StartDate = (dateEditFromDate.EditValue as DateTime?)?.Date,
            EndDate = (dateEditToDate.EditValue as DateTime?)?.Date.AddDays(1).AddTicks(-1),
            IncludeSiteStatus = checkEdit1.Checked,
            IncludeReasonReading = checkEdit2.Checked,
            IncludeMineName = checkEdit3.Checked,
            IncludeLevelName = checkEdit4.Checked,
            IncludeGroupName = checkEdit5.Checked,
        };

        /// <summary>
        /// The check boxes are left as they are, so the optional columns chosen stay in the report.
        /// </summary>
        private async Task ClearFiltersAsync()
        {
            foreach (var lookUpEdit in new[] { lookUpEdit1, lookUpEdit2, lookUpEdit3, lookUpEdit4, lookUpEdit5, lookUpEdit6, lookUpEdit7 })
                lookUpEdit.EditValue = null;
            dateEditFromDate.EditValue = null;
            dateEditToDate.EditValue = null;
            await RefreshData();
        }

        /// <summary>
        /// Loads the record of the focused row and opens it with the form given (EditRecords.Edit
        /// or EditRecords.New); the list is searched again when it was saved.
        /// </summary>
        private async Task LoadSelectedRecordInMainFormAsync(Func<INotesDataAccess, VentsimNoteLookups, RecordDataModel, DialogResult> openRecord)
        {
            // Does nothing before Initialize or when no data row is focused.
            if (!(gridViewHistory.GetFocusedRow() is DataRowView row) || DataAccess == null)
                return;
            // The record is loaded again by its ID, so the form gets the stored record, not the
            // grid's page copy.
            var record = await DataAccess.GetRow<RecordDataModel>(row[nameof(HistoryBaseRow.RecordID)].ToString());
            // Only an OK result searches again, which also returns the grid to its first page.
            if (record != null && openRecord(DataAccess, Lookups, record) == DialogResult.OK)
                await RefreshData();
        }
    }
}
