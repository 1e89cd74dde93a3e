using ZalnorexCommon;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex
{
    public partial class VentsimNoteStationImporter : Form
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected readonly BindingSource BindingSource;
        protected readonly VentsimNoteLookups Lookups;
        protected readonly INotesDataAccess DataAccess;

        private List<MineDataModel> _mines;
        private List<LevelDataModel> _levels;
        private List<GroupDataModel> _groups;
        private List<UserDataModel> _users;
        private List<StationDataModel> _existingStations;
        private List<ImportedStationRow> _mappedRows;
        private readonly BindingList<ImportMappingSelection<int>> _mineMappings;
        private readonly BindingList<ImportMappingSelection<Guid>> _levelMappings;
        private readonly BindingList<ImportMappingSelection<Guid>> _groupMappings;
        private readonly BindingList<ImportMappingSelection<Guid>> _userMappings;
        private BindingList<StationImportReviewRow> _reviewRows;
        private List<MappedImportedStationRow> _mappedReviewRows;
        private StationImportAnalysisSummary _reviewSummary;
        private Color _createdBackColor;
        private bool _createdColorLocked;
        private readonly ProgressController _progressController;

        private RepositoryItemLookUpEdit mineMappingEditor;
        private RepositoryItemLookUpEdit levelMappingEditor;
        private RepositoryItemLookUpEdit groupMappingEditor;
        private RepositoryItemLookUpEdit userMappingEditor;

        private IContainer components;
        private XtraTabControl xtraTabControl1;
        private XtraTabPage tabPageFile;
        private XtraTabPage uiDuplicateGroupPage;
        private GridControl gridControl1;
        private GridView gridView1;
        private XtraTabControl xtraTabControl2;
        private XtraTabPage tabPageMapping;
        private XtraTabPage tabPageChanges;
        private XtraTabPage tabPageConflict;
        private GridControl gridControl2;
        private GridView gridView2;
        private GridControl gridControl3;
        private GridView gridView3;
        private GridControl gridControl4;
        private GridView gridView4;
        private SimpleButton OpenNote;
        private ImageCollection imageCollection1;
        private SimpleButton simpleButton1;
        private LabelControl labelControl1;
        private LabelControl labelControl2;
        private LabelControl labelControl3;
        private LabelControl labelControl4;
        private LabelControl labelControl5;
        private LabelControl labelControl6;
        private LabelControl labelControl7;
        private LabelControl labelControl8;
        private LabelControl labelControl9;
        private LabelControl labelControl10;
        private LabelControl labelControl11;
        private LabelControl labelControl12;
        private SimpleButton simpleButton2;
        private LabelControl labelControl13;
        private LabelControl labelControl14;
        private LabelControl labelControl15;
        private LabelControl labelControl16;
        private LabelControl labelControl17;
        private LabelControl labelControl18;
        private SimpleButton simpleButton3;
        private SimpleButton simpleButton4;
        private XtraTabPage xtraTabPage1;
        private SimpleButton simpleButton5;
        private GridControl reviewGridControl;
        private GridView reviewGridView;
        private LabelControl labelControl19;
        private LabelControl labelControl20;
        private LabelControl labelControl21;
        private LabelControl labelControl22;
        private LabelControl labelControl23;
        private LabelControl labelControl24;
        private SimpleButton simpleButton6;
        private SimpleButton simpleButton7;
        private SimpleButton simpleButton8;
        private SimpleButton simpleButton9;
        private SimpleButton simpleButton10;
        private LabelControl labelControl25;
        private LabelControl labelControl26;
        private SimpleButton simpleButton11;
        private XtraTabPage xtraTabPage2;
        private LabelControl labelControl27;
        private LabelControl labelControl28;
        private LabelControl labelControl29;
        private LabelControl labelControl30;
        private LabelControl labelControl31;
        private LabelControl labelControl32;
        private SimpleButton simpleButton12;
        private SimpleButton simpleButton13;
        private GridControl gridControl6;
        private GridView gridView6;

        public VentsimNoteStationImporter()
        {
            InitializeComponent();

            _mineMappings = new BindingList<ImportMappingSelection<int>>();
            _levelMappings = new BindingList<ImportMappingSelection<Guid>>();
            _groupMappings = new BindingList<ImportMappingSelection<Guid>>();
            _userMappings = new BindingList<ImportMappingSelection<Guid>>();
            _reviewRows = new BindingList<StationImportReviewRow>();
            _mappedReviewRows = new List<MappedImportedStationRow>();
            _reviewSummary = new StationImportAnalysisSummary();
            _progressController = new ProgressController();
            InitializeReviewColors();
        }

        public VentsimNoteStationImporter(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : this()
        {
            Lookups = ventsimNoteLookups ?? throw new ArgumentNullException(nameof(ventsimNoteLookups));

            DataAccess = notesDataAccess ?? throw new ArgumentNullException(nameof(notesDataAccess));

            BindingSource = new BindingSource();
            SetFormatting();

            // Lookups load when the form is first shown rather than in the constructor, so the
            // progress display has a visible owner. Lookups must finish before the grid refresh,
            // because the refresh maps rows against the loaded mines, levels, groups and users.
            Shown += async (a, b) =>
            {
                LockScreen();
                try
                {
                    await ShowProgressAsync(PreloadAllLookupsAsync(), "Loading ...", "validating data");
                    await ShowProgressAsync(RefreshGridAsync(), "Refreshing Stations", "updating screen");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    DevExpress.XtraEditors.XtraMessageBox.Show(this, ex.Message, "Unable to Load Station Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    UnlockScreen();
                }
                // Focus and warning colours are applied even when loading failed, so the form
                // stays usable after the error message.
                OpenNote.Focus();
                SetAllWarningAppearance();
            };
        }

        private async Task PreloadAllLookupsAsync()
        {
            // The five lookup lists load in parallel on worker threads. Each task writes only its
            // own field, so the tasks do not share state. The mapping editors are filled only
            // after all five lists are done.
            await Task.WhenAll(
                Task.Run(() => Lookups.Load<MineDataModel>(() => _mines = DataAccess.GetAllMines())),
                Task.Run(() => Lookups.Load<LevelDataModel>(() => _levels = DataAccess.GetAllLevels())),
                Task.Run(() => Lookups.Load<GroupDataModel>(() => _groups = DataAccess.GetAllGroups())),
                Task.Run(() => Lookups.Load<UserDataModel>(() => _users = DataAccess.GetAllUsers())),
                Task.Run(() => Lookups.Load<StationDataModel>(() => _existingStations = DataAccess.GetAllStations())));

            await Task.WhenAll(LoadMineMappingEditorAsync(), LoadLevelMappingEditorAsync(), LoadGroupMappingEditorAsync(), LoadUserMappingEditorAsync());
        }

        private void SetupGridView()
        {
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsSelection.MultiSelect = true;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.OptionsView.ColumnAutoWidth = false;
            gridView1.Appearance.Row.ForeColor = Color.DimGray;
            gridView1.Appearance.HeaderPanel.ForeColor = Color.RoyalBlue;
            gridView1.RowCellStyle += GridView1_RowCellStyle;
        }

        private void SetupReviewGrid()
        {
            ReviewActionColumn.ColumnEdit = NoteActions.NoteImportReviewAction;
            ReviewSourceStatusColumn.ColumnEdit = NoteActions.ImportedStationStatus;
            ReviewTargetStateColumn.ColumnEdit = NoteActions.StationImportTargetState;

            reviewGridView.OptionsBehavior.Editable = true;
            reviewGridView.OptionsSelection.MultiSelect = true;
            reviewGridView.OptionsView.ShowGroupPanel = false;
            reviewGridView.OptionsView.ColumnAutoWidth = false;
            reviewGridView.CustomColumnDisplayText += ReviewGridView_CustomColumnDisplayText;
            reviewGridView.RowCellStyle += ReviewGridView_RowCellStyle;

            reviewGridView.DetailHeight = 550;
        }

        protected void SetFormatting()
        {
            gridView1.Columns["Mine"].FormatConditionContext += ReviewGridView_FormatConditionContext;
            gridView1.Columns["Level"].FormatConditionContext += ReviewGridView_FormatConditionContext;
            gridView1.Columns["Group"].FormatConditionContext += ReviewGridView_FormatConditionContext;
            gridView1.Columns["User"].FormatConditionContext += ReviewGridView_FormatConditionContext;

            MineMappingColumn.FormatConditionContext += ReviewGridView_FormatConditionContext;
            LevelMappingColumn.FormatConditionContext += ReviewGridView_FormatConditionContext;
            GroupMappingColumn.FormatConditionContext += ReviewGridView_FormatConditionContext;
            UserMappingColumn.FormatConditionContext += ReviewGridView_FormatConditionContext;
        }

        private async void BrowseButton_Click(object sender, EventArgs e)
        {
            // This is read before the dialog opens so it reflects the rows from earlier files. It
            // decides whether to ask between appending and starting a new list.
            bool hadFiles = gridView1.RowCount > 0;

            using (var dlg = new OpenFileDialog
            {
                Title = "Select Station Import Files",
                Multiselect = true,
                CheckFileExists = true,
                CheckPathExists = true,
                Filter =
                    "Supported Files|*.csv;*.xlsx;*.xls;*.json|" +
                    "CSV Files (*.csv)|*.csv|" +
                    "Excel Files (*.xlsx;*.xls)|*.xlsx;*.xls|" +
                    "JSON Files (*.json)|*.json|" +
                    "All Files (*.*)|*.*"
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;

                string[] fileNames = dlg.FileNames;

                LockScreen();
                try
                {
                    var appendedResult = await ShowProgressAsync(
                        OpenAndAppendStationFilesAsync(fileNames),
                        "Reading Files",
                        $"Reading {fileNames.Length} station import file{(fileNames.Length == 1 ? "" : "s")}...");

                    // When the chosen files yield no rows, the current list is left unchanged.
                    if (appendedResult.Parser.Rows.Count == 0)
                        return;

                    if (hadFiles)
                    {
                        var choice = PWC.ExecuteQuestion(
                            false,
                            "Variance Between Previous Data and New Information Available\n\n" +
                            "Would you like to<color=blue> APPEND </color>this new information or start a<color=red> NEW LIST </color>\n\n" +
                            $"Current Number of records: <color=blue>({gridView1.RowCount})</color>\n\n" +
                            $"Addition Records from: <color=blue>({appendedResult.AppendedRowCount})</color>\n");

                        // Answering No starts a new list by clearing the earlier rows before the
                        // new ones are applied. Any other answer keeps and appends them.
                        if (choice == DialogResult.No)
                            ClearParsedRowsAndUi();
                    }

                    await ShowProgressAsync(ApplyImportedStationRowsAsync(appendedResult.Parser), "Analyzing", "Comparing imported stations with existing data");
                    if (_mappedReviewRows.Count > 0)
                        xtraTabControl1.SelectedTabPage = uiDuplicateGroupPage;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    XtraMessageBox.Show(this, ex.Message, "Unable to Load Station Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    UnlockScreen();
                }
            }
        }

        private void AcceptImporterChanges_Click(object sender, EventArgs e)
        {
            RefreshReviewGridFromCurrentPending();
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            ClearImportedStations();
        }

        private void ReviewGridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            UpdateSelectedReviewRecord();
        }

        private void ReviewGridView_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column == ReviewActionColumn && e.Value is int actionValue)
                e.DisplayText = ((ImportReviewAction)actionValue).ToString();
        }

        private async void ProcessButton_Click(object sender, EventArgs e)
        {
            if (_mappedRows == null || _mappedRows.Count == 0)
            {
                MessageBox.Show(this, "Import a station file before processing.", "Station Processing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            LockScreen();
            try
            {
                xtraTabControl1.SelectedTabPage = uiDuplicateGroupPage;

                RefreshReviewGridFromCurrentPending();

                // When review rows exist, only the rows whose selected action calls for saving are
                // sent. Otherwise this falls back to converting every review row, which gives an
                // empty list when there are no review rows.
                var toProcess = _reviewRows != null && _reviewRows.Count > 0
                    ? GetReviewModelsForSelectedActions()
                    : GetModelsForProcessing(_reviewRows);

                var created = 0;

                created = await ShowProgressAsync(
                    DataAccess.SaveStationsAsync(toProcess),
                    "Saving ...",
                    "Saving note information ...");

                // A zero count is reported as a failure, so a batch where nothing needed saving
                // also shows the error message. Stations are reloaded only after a successful
                // save, so the next comparison sees the new records.
                if (created > 0)
                {
                    // This reload runs on the UI thread, unlike the parallel preload at start-up.
                    Lookups.Load<StationDataModel>(() => _existingStations = DataAccess.GetAllStations());
                    MessageBox.Show(this, $"{created} stations were saved successfully.", "Station Processing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    RefreshReviewGridFromCurrentPending();
                }
                else
                {
                    MessageBox.Show(this, $"Error saving station records, please review logs or try again", "Station Processing", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                XtraMessageBox.Show(this, ex.Message, "Unable to Process Imported Stations", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                UnlockScreen();
            }
        }

        private void ReviewGridView_FormatConditionContext(object sender, FormatConditionContextEventArgs e)
        {
            if (!(reviewGridView.GetRow(e.DataSourceIndex) is StationImportReviewRow row))
                return;

            switch (e.Column.FieldName)
            {
                case nameof(StationImportReviewRow.MineMappingText): ConfigureWarningCondition(e, row.RequiresMineMapping); break;
                case nameof(StationImportReviewRow.LevelMappingText): ConfigureWarningCondition(e, row.RequiresLevelMapping); break;
                case nameof(StationImportReviewRow.GroupMappingText): ConfigureWarningCondition(e, row.RequiresGroupMapping); break;
                case nameof(StationImportReviewRow.UserMappingText): ConfigureWarningCondition(e, row.RequiresUserMapping); break;
            }
        }

        private void ReviewGridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (!(reviewGridView.GetRow(e.RowHandle) is StationImportReviewRow row))
                return;
            // This runs for every cell paint, so work added here affects scrolling cost.
            DisplayImporterWarning("row", "");
            switch (e.Column.FieldName)
            {
                case nameof(StationImportReviewRow.MineMappingText): HighlightConfigured(e, row.RequiresMineMapping); break;
                case nameof(StationImportReviewRow.LevelMappingText): HighlightConfigured(e, row.RequiresLevelMapping); break;
                case nameof(StationImportReviewRow.GroupMappingText): HighlightConfigured(e, row.RequiresGroupMapping); break;
                case nameof(StationImportReviewRow.UserMappingText): HighlightConfigured(e, row.RequiresUserMapping); break;

                case nameof(StationImportReviewRow.MineMappingDisplay): HighlightConfigured(e, row.RequiresMineMapping); break;
                case nameof(StationImportReviewRow.LevelMappingDisplay): HighlightConfigured(e, row.RequiresLevelMapping); break;
                case nameof(StationImportReviewRow.GroupMappingDisplay): HighlightConfigured(e, row.RequiresGroupMapping); break;
                case nameof(StationImportReviewRow.UserMappingDisplay): HighlightConfigured(e, row.RequiresUserMapping); break;

                case nameof(StationImportReviewRow.ProposedTarget): HighlightReviewColumn(e, LightBlue); break;
                case nameof(StationImportReviewRow.ProposedNumber): HighlightReviewColumn(e, LightBlue); break;
                case nameof(StationImportReviewRow.ProposedSplitStation): HighlightReviewColumn(e, LightBlue); break;
                case nameof(StationImportReviewRow.ProposedComment): HighlightReviewColumn(e, LightBlue); break;
                case nameof(StationImportReviewRow.ProposedCreatedOn): HighlightReviewColumn(e, LightBlue); break;
                case nameof(StationImportReviewRow.ProposedUpdatedOn): HighlightReviewColumn(e, LightBlue); break;

                case nameof(StationImportReviewRow.SourceStatus): HighlightSourceStatus(e, row.SourceStatus); break;
                case nameof(StationImportReviewRow.Action): HighlightAction(e, row.Action); break;
                case nameof(StationImportReviewRow.TargetState): HighlightTargetState(e, row.TargetState); break;
                case nameof(StationImportReviewRow.UpdatedStationId):
                    HighlightReviewColumn(e, LightBlue);
                    break;
            }
        }

        private void ConfigureWarningCondition(FormatConditionContextEventArgs e, bool isWarning)
        {
            // Unmapped cells get high priority so their warning colour overrides other format
            // rules. Mapped cells show green.
            e.HighPriority = isWarning;
            e.Appearance.BackColor = isWarning ? LightBlue : LightGreen;
            e.Appearance.ForeColor = gridView1.Appearance.Row.ForeColor;
        }

        private void HighlightConfigured(RowCellStyleEventArgs e, bool isWarning)
        {
            e.Appearance.BackColor = isWarning ? LightBlue : LightGreen;
            e.Appearance.ForeColor = gridView1.Appearance.Row.ForeColor;
        }

        private void SetupMappingEditors()
        {
            SetupMappingEditor(gridControl1, gridView1, _mineMappings, mineMappingEditor, nameof(ImportMappingSelection<int>.Display), nameof(ImportMappingSelection<int>.SelectedValue));
            SetupMappingEditor(gridControl1, gridView1, _levelMappings, levelMappingEditor, nameof(ImportMappingSelection<Guid>.Display), nameof(ImportMappingSelection<Guid>.SelectedValue));
            SetupMappingEditor(gridControl1, gridView1, _groupMappings, groupMappingEditor, nameof(ImportMappingSelection<Guid>.Display), nameof(ImportMappingSelection<Guid>.SelectedValue));
            SetupMappingEditor(gridControl1, gridView1, _userMappings, userMappingEditor, nameof(ImportMappingSelection<Guid>.Display), nameof(ImportMappingSelection<Guid>.SelectedValue));
        }

        /// <summary>
        /// Binds one lookup editor to the display column of the given view. The grid is initialized
        /// first so the column collection exists before the editor is attached. The view is left
        /// read-only.
        /// </summary>
        private void SetupMappingEditor<TKey>(
            GridControl control, GridView view, BindingList<ImportMappingSelection<TKey>> bindingList,
            RepositoryItemLookUpEdit editor,
            string displayMember, string valueMember)
        {
            editor.ValueMember = valueMember;
            editor.DisplayMember = displayMember;
            control.ForceInitialize();
            control.RepositoryItems.Add(editor);
            var gridColumn = view.Columns[displayMember];
            gridColumn.ColumnEdit = editor;

            view.OptionsBehavior.Editable = false;
            view.CellValueChanged += GV_CellValueChanged;
        }

        private void GV_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
        }

        private void ClearMappings_Click(object sender, EventArgs e)
        {
            ClearMappings();
        }

        private async void SaveButton_Click(object sender, EventArgs e)
        {
            if (_mappedRows == null || _mappedRows.Count == 0)
            {
                MessageBox.Show(this, "Import a station file before saving.", "Station Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            LockScreen();
            try
            {
                // Save sends every review row, whatever its action. This differs from Process,
                // which sends only the selected actions.
                DataAccess.SaveStations(GetModelsForProcessing(_reviewRows));
                Lookups.Load<StationDataModel>(() => _existingStations = DataAccess.GetAllStations());
                await ShowProgressAsync(RefreshGridAsync(), "Refreshing ...", "refreshing afer save");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                XtraMessageBox.Show(this, ex.Message, "Unable to Save Station Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                UnlockScreen();
            }
        }

        private async Task LoadMineMappingEditorAsync(bool forceRefresh = false)
        {
            LoadMineMappingEditor(await Lookups.GetEditorAsync(forceRefresh));
        }

        private async Task LoadLevelMappingEditorAsync(bool forceRefresh = false)
        {
            LoadLevelMappingEditor(await Lookups.GetEditorAsync(forceRefresh));
        }

        private async Task LoadGroupMappingEditorAsync(bool forceRefresh = false)
        {
            LoadGroupMappingEditor(await Lookups.GetEditorAsync(forceRefresh));
        }

        private async Task LoadUserMappingEditorAsync(bool forceRefresh = false)
        {
            LoadUserMappingEditor(await Lookups.GetEditorAsync(forceRefresh));
        }

        /// <summary>
        /// With no imported rows, this only refreshes the pending review grid. Otherwise it
        /// re-applies the current mappings and rebuilds the analysis against the stored stations.
        /// </summary>
        private async Task RefreshGridAsync()
        {
            if (_mappedRows == null || _mappedRows.Count == 0)
            {
                RefreshReviewGridFromCurrentPending();
                return;
            }

            _mappedReviewRows = ApplyCurrentMappings(_mappedRows);
            _reviewSummary = DeduplicateMappedRows(_mappedReviewRows, _existingStations);
            SetMappedReviewSummary(_reviewSummary);

            DisplayReviewRowsReadyForApproval(_reviewRows.Count);
        }

        /// <summary>
        /// The list is replaced rather than set to null, so checks for an empty import still see
        /// zero rows.
        /// </summary>
        private void ClearImportedStations()
        {
            BindingSource.Clear();
            _mappedRows = new List<ImportedStationRow>();
            ClearParsedRowsAndUi();
        }

        private void ClearMappings()
        {
            foreach (var mineMapping in _mineMappings)
                mineMapping.ClearMapping();

            foreach (var levelMapping in _levelMappings)
                levelMapping.ClearMapping();

            foreach (var groupMapping in _groupMappings)
                groupMapping.ClearMapping();

            foreach (var userMapping in _userMappings)
                userMapping.ClearMapping();

            // These buttons stay disabled until mappings are chosen again.
            simpleButton5.Enabled = false;
            simpleButton3.Enabled = false;
        }

        private List<StationDataModel> GetModelsForProcessing(IList<StationImportReviewRow> reviewRows)
        {
            return reviewRows.Select(e => e.ToModel()).ToList();
        }

        /// <summary>
        /// Classifies each mapped row against stored stations and returns one result per usable
        /// row. A null input returns an empty summary, and null rows or rows with no parsed data
        /// are skipped with no result.
        /// </summary>
        private static StationImportAnalysisSummary DeduplicateMappedRows(
            IEnumerable<MappedImportedStationRow> mappedRows,
            IEnumerable<StationDataModel> existingStations)
        {
            var summary = new StationImportAnalysisSummary();
            if (mappedRows == null)
                return summary;

            // Stored stations are keyed by Id, and only positive Ids are kept, so an unsaved
            // station never matches. When several stations share an Id, the first one wins instead
            // of throwing on a duplicate key.
            var existingById = (existingStations ?? Enumerable.Empty<StationDataModel>())
                .Where(station => station != null && station.Id > 0)
                .GroupBy(station => station.Id)
                .ToDictionary(group => group.Key, group => group.First());

            foreach (var mappedRow in mappedRows)
            {
                if (mappedRow == null || mappedRow.Row == null)
                    continue;

                // A row with any mapping still unresolved is reported as New with the default
                // action. It is never compared with stored data, because its ids are not final
                // yet.
                if (!mappedRow.IsMappingComplete)
                {
                    summary.AddResult(new StationImportAnalysisResult(
                        mappedRow,
                        null,
                        default,
                        StationImportTargetState.New,
                        "Missing mine, level, group, or user mapping. This row will need to be reviewed before a save."));
                    continue;
                }

                // Imported rows are matched on NumberId against the stored station Id. No match
                // means the row is a new station.
                if (!existingById.TryGetValue(mappedRow.Row.NumberId, out var existingStation))
                {
                    summary.AddResult(new StationImportAnalysisResult(
                        mappedRow,
                        null,
                        ImportReviewAction.None,
                        StationImportTargetState.New,
                        "New station record. Accepting will add it to the local database."));
                    continue;
                }

                // The row counts as identical only when every compared field matches. Comments are
                // compared after normalizing, with an ordinal match. The split station and the
                // dates go through AreEqual, so adding a field here changes which rows are flagged
                // Changed.
                var isIdentical =
                    existingStation.MineId == mappedRow.MineId &&
                    existingStation.LevelId == mappedRow.LevelId &&
                    existingStation.GroupId == mappedRow.GroupId &&
                    existingStation.UserId == mappedRow.UserId &&
                    existingStation.Number == mappedRow.Row.Number &&
                    AreEqual(existingStation.SplitStation, mappedRow.Row.SplitStation) &&
                    string.Equals(Normalize(existingStation.Comment), Normalize(mappedRow.Row.Comment), StringComparison.Ordinal) &&
                    AreEqual(existingStation.CreatedOn, mappedRow.Row.CreatedOn) &&
                    AreEqual(existingStation.UpdatedOn, mappedRow.Row.UpdatedOn);

                if (isIdentical)
                {
                    summary.AddResult(new StationImportAnalysisResult(
                        mappedRow,
                        existingStation,
                        ImportReviewAction.None,
                        StationImportTargetState.Identical,
                        ""));
                    continue;
                }

                // An existing station with any differing value is reported as Changed with no
                // action chosen. The user must set an action on the review grid before it is
                // saved.
                summary.AddResult(new StationImportAnalysisResult(
                    mappedRow,
                    existingStation,
                    ImportReviewAction.None,
                    StationImportTargetState.Changed,
                    "Station exists and the import contains different values. This row will need to be marked UPDATE before it is saved."));
            }

            return summary;
        }

        private static BindingList<StationImportReviewRow> CreateReviewRows(StationImportAnalysisSummary analysis)
        {
            var rows = new BindingList<StationImportReviewRow>();
            foreach (var item in analysis.Results)
                rows.Add(new StationImportReviewRow(item));
            return rows;
        }

        /// <summary>
        /// Only active, non-null stations are indexed. The Locations index needs a positive mine
        /// and non-empty level and group ids. The Descriptions index needs a comment that is not
        /// blank.
        /// </summary>
        private static Dictionary<string, List<StationDataModel>> BuildTargetIndexes(IEnumerable<StationDataModel> existingStations)
        {
            var stations = existingStations?.Where(x => x != null).Where(x => x.State == ObjectState.Active).ToList() ?? new List<StationDataModel>();

            return new Dictionary<string, List<StationDataModel>>
            {
                [ImportReviewTargets.Numbers] = stations.Where(x => x.Id > 0).ToList(),
                [ImportReviewTargets.Locations] = stations
                    .Where(x => x.MineId > 0 && x.LevelId != Guid.Empty && x.GroupId != Guid.Empty)
                    .ToList(),
                [ImportReviewTargets.Descriptions] = stations.Where(x => !string.IsNullOrWhiteSpace(x.Comment)).ToList()
            };
        }

        /// <summary>
        /// For example, Locations with 3 and two GUIDs a and b gives "3|a|b". Numbers and
        /// Descriptions use the first id alone. An unknown target gives an empty key.
        /// </summary>
        private static string BuildTargetKey(string targetType, int firstId, Guid secondId, Guid thirdId)
        {
            switch (targetType)
            {
                case ImportReviewTargets.Numbers: return firstId.ToString();
                case ImportReviewTargets.Locations: return $"{firstId}|{secondId}|{thirdId}";
                case ImportReviewTargets.Descriptions: return firstId.ToString();
                default: return string.Empty;
            }
        }

        private static bool MatchesLocation(MappedImportedStationRow row, StationDataModel station)
        {
            return row.Row.Number == station.Number &&
                   row.MineId == station.MineId &&
                   row.LevelId == station.LevelId &&
                   row.GroupId == station.GroupId;
        }

        private static bool HasDifferentDescription(string leftValue, string rightValue)
        {
            return !string.Equals(Normalize(leftValue), Normalize(rightValue), StringComparison.Ordinal);
        }

        /// <summary>
        /// Two values count as different when exactly one is present, or when both are present and
        /// unequal. Two nulls are equal.
        /// </summary>
        private static bool HasDifferentOptionalNumber(double? leftValue, double? rightValue)
        {
            return leftValue.HasValue != rightValue.HasValue ||
                   (leftValue.HasValue && !leftValue.Value.Equals(rightValue.GetValueOrDefault()));
        }

        private static bool HasDifferentOptionalInteger(int? leftValue, int? rightValue)
        {
            return leftValue.HasValue != rightValue.HasValue ||
                   (leftValue.HasValue && leftValue.Value != rightValue.GetValueOrDefault());
        }

        /// <summary>
        /// Inconsistent source rows start with no action so the user must decide. Every other
        /// status defaults to Insert.
        /// </summary>
        private static ImportReviewAction GetDefaultReviewAction(ImportedStationStatus sourceStatus)
        {
            return sourceStatus == ImportedStationStatus.Inconsistent
                ? ImportReviewAction.None
                : ImportReviewAction.Insert;
        }

        private bool tabPageSelectionEventActive = false;

        private void EnableTabPageSelectionEvents()
        {
            Boolean original = tabPageSelectionEventActive;

            // Index 2 is the third tab page. Entering it with unmapped values runs the mapping
            // handler instead of arming the selection event.
            if (xtraTabControl1.SelectedTabPageIndex == 2 && HasNullMapping())
                HandleMapValues();
            else
                tabPageSelectionEventActive = true;

            // Activity is toggled only when the armed state actually changed.
            if (original != tabPageSelectionEventActive)
                ToggleActivity(xtraTabControl1.SelectedTabPage);
        }

        private async void HandleTabPageSelectionEvent(object sender, TabPageChangedEventArgs e)
        {
            if ((sender == xtraTabControl1) && tabPageSelectionEventActive)
            {
                try
                {
                    if (xtraTabControl1.SelectedTabPageIndex == 2 && HasNullMapping()) HandleMapValues();
                    if (xtraTabControl1.SelectedTabPageIndex == 3 && HasNullChanges()) HandleChangeValues();

                    // A full reload runs only when the last tab is selected.
                    if (xtraTabControl1.TabPages.Count == xtraTabControl1.SelectedTabPageIndex + 1)
                    {
                        var forceRefresh = tabPageSelectionEventActive;
                        LockScreen();
                        await ShowProgressAsync(ProcessSelectedTabLoad(forceRefresh), "Refreshing", "processing mine lookup");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, $"{ex.Message}");
                }
                finally
                {
                    // Event handling is disarmed after each handled change, so it must be re-armed
                    // before the next one.
                    tabPageSelectionEventActive = false;
                    UnlockScreen();
                }
            }
            ToggleActivity(e.Page);
        }

        private void ToggleActivity(XtraTabPage selectedTabPage)
        {
            TogglePanelActivity(selectedTabPage, tabPageFile);
            TogglePanelActivity(selectedTabPage, uiDuplicateGroupPage);
            TogglePanelActivity(selectedTabPage, tabPageMapping);
            TogglePanelActivity(selectedTabPage, tabPageChanges);
            TogglePanelActivity(selectedTabPage, tabPageConflict);
        }

        /// <summary>
        /// All controls on the previously selected page are disabled unless it has the same caption
        /// as the target page. The target page is then enabled. Pages are compared by Text, not by
        /// reference.
        /// </summary>
        private void TogglePanelActivity(XtraTabPage previousPage, XtraTabPage setPage)
        {
            if (previousPage == null || previousPage.Text != setPage.Text)
                previousPage?.Controls.Cast<Control>()
                    .OrderBy(e1 => e1 is XtraTabControl ? 0 : e1.TabIndex)
                    .ToList().ForEach(e1 =>
                        ToggleStatesOfAllChildControls(e1, false)
                    );

            ToggleStatesOfAllChildControls(setPage, true);
        }

        /// <summary>
        /// Nested tab controls are ordered first, and every control inside their pages is disabled
        /// before the parent control gets the requested state.
        /// </summary>
        private void ToggleStatesOfAllChildControls(Control particularControl, Boolean state)
        {
            particularControl.Controls.Cast<Control>()
                .OrderBy(e1 => e1 is XtraTabControl ? 0 : e1.TabIndex)
                .ToList().ForEach(e1 =>
                {
                    if (e1 is XtraTabControl tabControl)
                    {
                        tabControl.TabPages.Cast<Control>()
                            .ToList().ForEach(e2 =>
                                e2.Controls.Cast<Control>()
                                    .OrderBy(e3 => e3 is XtraTabControl ? 0 : e3.TabIndex)
                                    .ToList().ForEach(e3 =>
                                        ToggleStatesOfAllChildControls(e3, false)
                                ));
                    }
                    e1.Enabled = state;
                });
        }

        private void RecordNewDecision(ImportReviewAction value)
        {
            if (_reviewRows == null || reviewGridView.FocusedRowHandle < 0)
                return;

            var row = reviewGridView.GetRow(reviewGridView.FocusedRowHandle) as StationImportReviewRow;
            if (row == null)
                return;

            // An Invalid target state is reset to the default before the decision is applied.
            // Other states are kept.
            var targetState = row.TargetState == StationImportTargetState.Invalid ? default(StationImportTargetState) : row.TargetState;
            row.Apply(new StationImportAnalysisResult(row, value, targetState, value == ImportReviewAction.Update ? "Update" : "Saved to batch"));

            reviewGridView.RefreshRow(reviewGridView.FocusedRowHandle);
            // Moving focus away and then to the first row forces the grid to re-evaluate the
            // focused row. After a decision, focus always lands on the first row.
            reviewGridView.FocusedRowHandle = reviewGridView.GetRowHandle(-1);
            reviewGridView.FocusedRowHandle = reviewGridView.GetRowHandle(0);
        }

        /// <summary>
        /// Every visible row that still has no action is marked Delete. Rows that already have an
        /// action keep it.
        /// </summary>
        private void RecordExcludeDecision()
        {
            for (int i = 0; i < reviewGridView.DataRowCount; i++)
            {
                var rowHandle = reviewGridView.GetVisibleRowHandle(i);

                if (reviewGridView.GetRow(rowHandle) is StationImportReviewRow row && row.Action == ImportReviewAction.None)
                    row.Action = ImportReviewAction.Delete;

                reviewGridView.RefreshRow(rowHandle);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
