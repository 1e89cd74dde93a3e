using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using NLog;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Utils;

namespace BralaNex
{
    public partial class ViewHistoryControl : UserControl
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        protected readonly BindingSource BindingSource;
        private readonly ProgressController _progressController;
        private CancellationTokenSource? _searchCancellationSource;
        private bool _searchInProgress;
        protected VentsimNoteLookups Lookups;
        protected INotesDataAccess? DataAccess;
        private readonly RepositoryItemButtonEdit _openFormButton;
        private EventHandler? _syncStatusChanged;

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

            _openFormButton = new RepositoryItemButtonEdit();
            // The default ellipsis button is removed so the cell shows only the edit glyph.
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
            // The lambda is async void from the grid's point of view; exceptions escaping
            // LoadSelectedRecordInMainFormAsync are not caught here.
            _openFormButton.ButtonPressed += async (s, e) => await LoadSelectedRecordInMainFormAsync(newRecord: false);

            BindingSource = new();
            gridControlHistory.DataSource = BindingSource;
            gridViewHistory.OptionsNavigation.EnterMoveNextColumn = true;
            gridViewHistory.OptionsView.BestFitMode = GridBestFitMode.Fast;

            DoubleBuffered = true;
        }

        /// <summary>
        /// Both arguments are required and are stored before the lookups and data load, which
        /// depend on them; the first search runs as part of initialization.
        /// </summary>
        public async Task Initialize(INotesDataAccess dataAccess, VentsimNoteLookups lookups)
        {
            DataAccess = dataAccess ?? throw new ArgumentNullException(nameof(dataAccess));
            Lookups = lookups ?? throw new ArgumentNullException(nameof(lookups));

            btnNextPage.Image = Properties.Resources.DataNavigator_Next_16x16;
            btnPreviousPage.Image = Properties.Resources.DataNavigator_Prev_16x16;

            await RefreshLookupControls();
            await RefreshData();
        }

        public async Task RefreshData() => await LoadDataAsync();

        /// <summary>
        /// Explicit accessors over the private delegate so subscribers are stored in
        /// _syncStatusChanged.
        /// </summary>
        public event EventHandler? SyncStatusChanged
        {
            add { _syncStatusChanged += value; }
            remove { _syncStatusChanged -= value; }
        }

        /// <summary>
        /// Wraps the search with logging; SearchHistoryAsync shows its own error box, so this
        /// handler only sees errors escaping that method.
        /// </summary>
        protected async Task LoadDataAsync()
        {
            try
            {
                Logger.Debug("Loading history data...");

                await SearchHistoryAsync();

                Logger.Debug("History data loaded successfully: {0} rows", BindingSource.Count);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error loading history data");
                XtraMessageBox.Show("Error loading data: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only one search runs at a time: a call made while a search is in flight returns at once
        /// without searching, so filter changes made meanwhile are not picked up until the next
        /// call.
        /// </summary>
        private async Task SearchHistoryAsync()
        {
            if (_searchInProgress)
            {
                Logger.Info("Search operation already in progress, skipping concurrent request");
                return;
            }

            try
            {
                _progressController.ShowProgress("Searching...");

                var filterParams = GetCurrentReportFilterParameters();

                // The previous token source is cancelled before it is disposed and replaced, so
                // any earlier request still holding its token sees cancellation and drops its
                // result instead of overwriting the grid.
                _searchCancellationSource?.Cancel();
                _searchCancellationSource?.Dispose();
                _searchCancellationSource = new CancellationTokenSource();
                var cancellationToken = _searchCancellationSource.Token;

                // Set only after the filter parameters are read and the token source is replaced,
                // so an exception before this point leaves the flag false.
                _searchInProgress = true;
          
                if (cancellationToken.IsCancellationRequested)
                    return;

                var dataTable = await DataAccess.GetHistoryReport(filterParams);

                // Checked again after the await because a newer search may have cancelled this
                // token while the report was loading; returning here keeps the stale table out of
                // the grid.
                if (cancellationToken.IsCancellationRequested)
                    return;

                if (gridViewHistory != null)
                {
                    BindingSource.DataSource = dataTable;

                    // The report carries the PDF column, which is not meant for display; it is
                    // hidden after each rebind because assigning a new data source can recreate
                    // the grid columns.
                    if (gridViewHistory.Columns["ConvertedRecordPdf"] != null)
                        gridViewHistory.Columns["ConvertedRecordPdf"].Visible = false;
                }
          
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error searching history data: {ex.Message}", 
                    "Search Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Cleared in finally so a failed or cancelled search never leaves the guard set
                // and blocks every later search.
                _searchInProgress = false;
               
                _progressController.CloseProgress();
            }
        }

        private async Task EditSelectedRecordAsync()
        {
            await LoadSelectedRecordInMainFormAsync(newRecord: false);
        }

        private async Task CreateNewRecordAsync()
        {
            await LoadSelectedRecordInMainFormAsync(newRecord: true);
        }

        private async void gridViewHistory_DoubleClick(object? sender, EventArgs e)
        {
            await EditSelectedRecordAsync();
        }

        // Left for the issue on records and history, which fills them: the filter lookups, the
        // filters read from them, and opening the selected record.
        private Task RefreshLookupControls() => Task.CompletedTask;

        private HistoryReportFilterParams GetCurrentReportFilterParameters() => new HistoryReportFilterParams();

        private Task LoadSelectedRecordInMainFormAsync(bool newRecord) => Task.CompletedTask;
    }
}
