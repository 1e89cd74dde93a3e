/*
 * Imports stations from one or more Excel files into a review workflow. Rows read from the files
 * are appended to a pending list, and each distinct mine, level, group and user name is mapped to
 * a stored item. Each mapped row is then compared with the stored stations by mine and trimmed
 * name and classed as new, an exact duplicate or a conflict. The review grid holds one row per
 * analysis result, with an action (Import, Ignore or Undecided) that the user edits, and the
 * process button saves only rows marked Import. Lookups and stored stations load once when the
 * form is shown, and changes to mappings or decisions re-run the mapping and comparison, carrying
 * decisions forward by row position while tab headers and warning labels are recoloured.
 */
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
using BralaNex.EditForms;
using BralaNex.Model;
using BralaNex.Utils;

namespace BralaNex
{
    public partial class VentsimNoteStationImporter : VentsimNotesForm
    {
        /// <summary>
        /// Stored lookups and stations, filled together by PreloadAllLookupsAsync.
        /// _existingStations is reloaded after each save and when the last tab is opened, and it is
        /// the base for every comparison.
        /// </summary>
        private List<MineDataModel> _mines;
        private List<LevelDataModel> _levels;
        private List<GroupDataModel> _groups;
        private List<UserDataModel> _users;
        private List<StationDataModel> _existingStations;
        /// <summary>
        /// Pending rows read from all files so far, in read order. Appending builds a new list, and
        /// that list is also the BindingSource data shown on the file grid.
        /// </summary>
        private List<ImportedStationRow> _importedRows;
        /// <summary>
        /// One selection per distinct imported name. These lists are bound once to the mapping
        /// grids, so they are emptied with Clear rather than replaced, which keeps the grids
        /// attached to the same instances.
        /// </summary>
        private readonly BindingList<ImportMappingSelection<int>> _mineMappings = new BindingList<ImportMappingSelection<int>>();
        private readonly BindingList<ImportMappingSelection<Guid>> _levelMappings = new BindingList<ImportMappingSelection<Guid>>();
        private readonly BindingList<ImportMappingSelection<Guid>> _groupMappings = new BindingList<ImportMappingSelection<Guid>>();
        private readonly BindingList<ImportMappingSelection<Guid>> _userMappings = new BindingList<ImportMappingSelection<Guid>>();
        /// <summary>
        /// Rebuilt from each analysis summary and rebound to the review grid. Its order follows the
        /// summary results, and RefreshReviewGridFromCurrentPending relies on that order to carry
        /// actions forward by position.
        /// </summary>
        private BindingList<StationImportReviewRow> _reviewRows = new BindingList<StationImportReviewRow>();
        /// <summary>
        /// Result of applying the current mappings to _importedRows. The file grid's row styling
        /// indexes it by row handle.
        /// </summary>
        private List<MappedImportedStationRow> _mappedReviewRows = new List<MappedImportedStationRow>();
        private StationImportAnalysisSummary _reviewSummary = new StationImportAnalysisSummary();
        /// <summary>
        /// Back colour for rows whose status is NewStation. It is set once by
        /// InitializeReviewColors, and the flag stops a later call from changing it.
        /// </summary>
        private Color _createdBackColor;
        private bool _createdColorLocked;
        private static readonly Color LightBlue = Color.LightBlue;
        private static readonly Color LightGreen = Color.LightGreen;

        /// <summary>
        /// Lookup editors supplied by the Lookups object during preload. They stay null until then,
        /// so SetupMappingEditors must run after they are loaded.
        /// </summary>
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
            // Builds only the controls and colours. No grid binding, formatting or Shown handler
            // is set up, so no data is loaded through this constructor.
            InitializeComponent();
            InitializeReviewColors();
        }

        /// <summary>
        /// Both dependencies are rejected when null before the base constructor receives them.
        /// </summary>
        public VentsimNoteStationImporter(INotesDataAccess notesDataAccess, VentsimNoteLookups ventsimNoteLookups)
            : base(notesDataAccess ?? throw new ArgumentNullException(nameof(notesDataAccess)),
                ventsimNoteLookups ?? throw new ArgumentNullException(nameof(ventsimNoteLookups)))
        {
            InitializeComponent();
            InitializeReviewColors();

            // The file grid is bound to the inherited BindingSource. Its data source is swapped to
            // a new _importedRows list whenever rows are appended or cleared.
            gridControl1.DataSource = BindingSource;
            SetupGridView();
            SetupReviewGrid();
            SetFormatting();

            // Loading waits for the Shown event so the progress display has a visible form.
            // Lookups must finish before the grid refresh, because the refresh applies the
            // mappings and compares rows with the stored stations.
            Shown += async (a, b) =>
            {
                LockScreen();
                try
                {
                    // Each task is started before ShowProgressAsync receives it; the helper only
                    // shows progress while waiting.
                    await ShowProgressAsync(PreloadAllLookupsAsync(), "Loading ...", "validating data");
                    await ShowProgressAsync(RefreshGridAsync(), "Refreshing Stations", "updating screen");
                }
                catch (Exception ex)
                {
                    // A load failure is logged and shown, and the form stays open with whatever
                    // data did load.
                    Logger.Error(ex);
                    XtraMessageBox.Show(this, ex.Message, "Unable to Load Station Import", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    UnlockScreen();
                }
                // These calls run after the finally block, even when loading failed, so the
                // warnings and tab handling reflect the data actually present.
                OpenNote.Focus();
                SetAllWarningAppearance();
                EnableTabPageSelectionEvents();
            };
        }

        private async Task PreloadAllLookupsAsync()
        {
            // The five reads run at once, each on the thread pool and each writing its own field.
            // All of them must finish before the mapping editors are loaded.
            await Task.WhenAll(
                Task.Run(async () => _mines = await DataAccess.GetAllMines()),
                Task.Run(async () => _levels = await DataAccess.GetAllLevels()),
                Task.Run(async () => _groups = await DataAccess.GetAllGroups()),
                Task.Run(async () => _users = await DataAccess.GetAllUsers()),
                Task.Run(async () => _existingStations = await DataAccess.GetAllStations()));

            // The editor fields are filled by these loads, so SetupMappingEditors has to come
            // after them; otherwise it would attach null editors.
            await Task.WhenAll(LoadMineMappingEditorAsync(), LoadLevelMappingEditorAsync(), LoadGroupMappingEditorAsync(), LoadUserMappingEditorAsync());
            SetupMappingEditors();
        }

        private void SetupGridView()
        {
            // The file grid is read-only; imported names are corrected on the mapping grids, not
            // here.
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
            // Action and status cells use lookup editors that list the enum names. Each
            // NoteActions property returns a new editor.
            ReviewActionColumn.ColumnEdit = NoteActions.NoteImportReviewAction;
            ReviewSourceStatusColumn.ColumnEdit = NoteActions.ImportedStationStatus;

            reviewGridView.OptionsBehavior.Editable = true;
            reviewGridView.OptionsSelection.MultiSelect = true;
            reviewGridView.OptionsView.ShowGroupPanel = false;
            reviewGridView.OptionsView.ColumnAutoWidth = false;
            reviewGridView.CustomColumnDisplayText += ReviewGridView_CustomColumnDisplayText;
            reviewGridView.RowCellStyle += ReviewGridView_RowCellStyle;

            reviewGridView.DetailHeight = 550;
        }

        /// <summary>
        /// Hides the base SetFormatting with new, so only calls made through this type reach this
        /// version. The constructor calls it after both grids are set up.
        /// </summary>
        protected new void SetFormatting()
        {
            // The four file-grid name columns and the four review mapping columns share one format
            // handler, which reads the review row at the event's data-source index.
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
            // Captured before the dialog opens, so the append-or-replace question is asked only
            // when rows were already listed.
            bool hadFiles = gridView1.RowCount > 0;

            using (var dlg = new OpenFileDialog
            {
                Title = "Select Station Import Files",
                Multiselect = true,
                CheckFileExists = true,
                CheckPathExists = true,
                Filter =
                    "Supported Files|*.xlsx|" +
                    "Excel Files (*.xlsx)|*.xlsx|" +
                    "All Files (*.*)|*.*"
            })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;

                string[] fileNames = dlg.FileNames;

                LockScreen();
                try
                {
                    // The files are read without touching the form. Their rows are applied below
                    // only after the user chooses to append or to replace.
                    var appendedResult = await ShowProgressAsync(
                        OpenAndAppendStationFilesAsync(fileNames),
                        "Reading Files",
                        $"Reading {fileNames.Length} station import file{(fileNames.Length == 1 ? "" : "s")}...");

                    // Files that yield no rows leave everything as it was; the finally block still
                    // unlocks the screen.
                    if (appendedResult.LoadResult.ImportedRows.Count == 0)
                        return;

                    if (hadFiles)
                    {
                        var choice = XtraMessageBox.Show(
                            this,
                            "Variance Between Previous Data and New Information Available\n\n" +
                            "Would you like to APPEND this new information (Yes) or start a NEW LIST (No)\n\n" +
                            $"Current Number of records: ({gridView1.RowCount})\n\n" +
                            $"Addition Records from: ({appendedResult.AppendedRowCount})\n",
                            "Station Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        // Choosing No clears the old rows and mappings first, so the rows just
                        // read become the whole list when applied below.
                        if (choice == DialogResult.No)
                            ClearParsedRowsAndUi();
                    }

                    // Applying the rows also adds their names to the mapping lists and runs the
                    // first comparison.
                    await ShowProgressAsync(ApplyImportedStationRowsAsync(appendedResult.LoadResult), "Analyzing", "Comparing imported stations with existing data");
                    // The review page is selected only when the analysis produced mapped rows.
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

        private void TemplateButton_Click(object sender, EventArgs e)
        {
            using (var dlg = new SaveFileDialog { Title = "Save Station Import Template", Filter = "Excel Files (*.xlsx)|*.xlsx", FileName = "StationImportTemplate.xlsx" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    // A failure to write the template is logged and shown; no state on the form
                    // changes either way.
                    ImportTemplateBuilder.CreateStationTemplateFile(dlg.FileName);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    XtraMessageBox.Show(this, ex.Message, "Unable to Save Station Template", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void AcceptImporterChanges_Click(object sender, EventArgs e)
        {
            // Accept re-applies the mappings and re-runs the comparison, keeping decisions already
            // made for rows whose status has not changed.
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
            // Applies only when the cell value arrives boxed as an int. The int is cast to
            // ImportReviewAction, and the enum name is shown in place of the number.
            if (e.Column == ReviewActionColumn && e.Value is int actionValue)
                e.DisplayText = ((ImportReviewAction)actionValue).ToString();
        }

        private async void ProcessButton_Click(object sender, EventArgs e)
        {
            // Without pending rows there is nothing to save, so processing stops with a notice.
            if (_importedRows == null || _importedRows.Count == 0)
            {
                MessageBox.Show(this, "Import a station file before processing.", "Station Processing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            LockScreen();
            try
            {
                xtraTabControl1.SelectedTabPage = uiDuplicateGroupPage;

                // The comparison is re-run first, so the models built below reflect the current
                // mappings, decisions and stored stations.
                RefreshReviewGridFromCurrentPending();

                // When review rows exist, only those marked Import become models. With no review
                // rows, the other branch maps the empty list into an empty batch, which the check
                // below reports as 0 saved.
                var toProcess = _reviewRows != null && _reviewRows.Count > 0
                    ? GetReviewModelsForSelectedActions()
                    : GetModelsForProcessing(_reviewRows);

                var created = await ShowProgressAsync(
                    SaveStationsAsync(toProcess),
                    "Saving ...",
                    "Saving note information ...");

                // A zero count is reported as a failure unless nothing was sent: a batch where nothing
                // needed saving shows 0 saved. Stations are reloaded only after a successful
                // save, so the next comparison sees the new records.
                if (created > 0 || toProcess.Count == 0)
                {
                    _existingStations = await DataAccess.GetAllStations(true);
                    // The count shown is the value returned by SaveStationsAsync. The review is
                    // then rebuilt against the reloaded stations.
                    MessageBox.Show(this, $"{created} stations were saved successfully.", "Station Processing", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    RefreshReviewGridFromCurrentPending();
                }
                else
                {
                    MessageBox.Show(this, "Error saving station records, please review logs or try again", "Station Processing", MessageBoxButtons.OK, MessageBoxIcon.Error);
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
            // Columns from both grids call this handler, but the row is always looked up on the
            // review grid by data-source index. When that index does not give a review row, the
            // cell keeps its default format.
            if (!(reviewGridView.GetRow(e.DataSourceIndex) is StationImportReviewRow row))
                return;

            switch (e.Column.FieldName)
            {
                // A mapping counts as missing while its id is still the default: 0 for the mine,
                // Guid.Empty for level and group, and null for the recorded-by user.
                case nameof(ImportedStationRow.MineName): ConfigureWarningCondition(e, row.MineId == 0); break;
                case nameof(ImportedStationRow.LevelName): ConfigureWarningCondition(e, row.LevelId == Guid.Empty); break;
                case nameof(ImportedStationRow.GroupName): ConfigureWarningCondition(e, row.GroupId == Guid.Empty); break;
                case nameof(ImportedStationRow.RecordedByName): ConfigureWarningCondition(e, row.RecordedById == null); break;
            }
        }

        private void ReviewGridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (!(reviewGridView.GetRow(e.RowHandle) is StationImportReviewRow row))
                return;
            // Every painted cell clears the review-row warning label. DisplayImporterWarning
            // writes only text that differs, so repeated painting does not reassign it.
            DisplayImporterWarning("row", "");
            switch (e.Column.FieldName)
            {
                // Id cells are blue while unmapped and green once mapped, using the same tests as
                // the format handler.
                case nameof(StationImportReviewRow.MineId): HighlightConfigured(e, row.MineId == 0); break;
                case nameof(StationImportReviewRow.LevelId): HighlightConfigured(e, row.LevelId == Guid.Empty); break;
                case nameof(StationImportReviewRow.GroupId): HighlightConfigured(e, row.GroupId == Guid.Empty); break;
                case nameof(StationImportReviewRow.RecordedById): HighlightConfigured(e, row.RecordedById == null); break;

                // Name, description and matched station id are always blue.
                case nameof(StationImportReviewRow.StationName): HighlightReviewColumn(e, LightBlue); break;
                case nameof(StationImportReviewRow.Description): HighlightReviewColumn(e, LightBlue); break;

                case nameof(StationImportReviewRow.Status): HighlightSourceStatus(e, row.Status); break;
                case nameof(StationImportReviewRow.Action): HighlightAction(e, row.Action); break;
                case nameof(StationImportReviewRow.ExistingStationId):
                    HighlightReviewColumn(e, LightBlue);
                    break;
            }
        }

        private void ConfigureWarningCondition(FormatConditionContextEventArgs e, bool isWarning)
        {
            // A warning raises the condition to high priority so its colour wins over other
            // formatting on the cell. The text colour follows the file grid's row colour.
            e.HighPriority = isWarning;
            e.Appearance.BackColor = isWarning ? LightBlue : LightGreen;
            e.Appearance.ForeColor = gridView1.Appearance.Row.ForeColor;
        }

        private void HighlightConfigured(RowCellStyleEventArgs e, bool isWarning)
        {
            // Same colour rule as ConfigureWarningCondition, applied directly to a single painted
            // cell.
            e.Appearance.BackColor = isWarning ? LightBlue : LightGreen;
            e.Appearance.ForeColor = gridView1.Appearance.Row.ForeColor;
        }

        private void SetupMappingEditors()
        {
            // Each mapping grid shows the imported name read-only and lets the user pick the
            // stored item's id through that entity's lookup editor.
            SetupMappingEditor(gridControl2, gridView2, _mineMappings, mineMappingEditor, nameof(ImportMappingSelection<int>.ImportedValue), nameof(ImportMappingSelection<int>.Id));
            SetupMappingEditor(gridControl3, gridView3, _levelMappings, levelMappingEditor, nameof(ImportMappingSelection<Guid>.ImportedValue), nameof(ImportMappingSelection<Guid>.Id));
            SetupMappingEditor(gridControl4, gridView4, _groupMappings, groupMappingEditor, nameof(ImportMappingSelection<Guid>.ImportedValue), nameof(ImportMappingSelection<Guid>.Id));
            SetupMappingEditor(gridControl6, gridView6, _userMappings, userMappingEditor, nameof(ImportMappingSelection<Guid>.ImportedValue), nameof(ImportMappingSelection<Guid>.Id));

            // The review grid shows each row's mapped mine, level, group and user by name.
            MineMappingColumn.ColumnEdit = mineMappingEditor;
            LevelMappingColumn.ColumnEdit = levelMappingEditor;
            GroupMappingColumn.ColumnEdit = groupMappingEditor;
            UserMappingColumn.ColumnEdit = userMappingEditor;
        }

        /// <summary>
        /// Binds the mapping list to the given view and puts the lookup editor on its value column,
        /// where the stored item is chosen for each imported name. The grid is initialized first so
        /// the column collection exists before the editor is attached. The imported names stay
        /// read-only.
        /// </summary>
        private void SetupMappingEditor<TKey>(
            GridControl control, GridView view, BindingList<ImportMappingSelection<TKey>> bindingList,
            RepositoryItemLookUpEdit editor,
            string displayMember, string valueMember)
        {
            // Binding the list and forcing initialization creates the columns named by
            // displayMember and valueMember, which the lines below index by name.
            control.DataSource = bindingList;
            control.ForceInitialize();
            control.RepositoryItems.Add(editor);
            view.Columns[valueMember].ColumnEdit = editor;
            view.Columns[displayMember].OptionsColumn.AllowEdit = false;

            view.OptionsBehavior.Editable = true;
            view.CellValueChanged += GV_CellValueChanged;
        }

        /// <summary>
        /// Choosing a stored item maps the imported name; the buttons that use the mappings are
        /// enabled again.
        /// </summary>
        private void GV_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Only a change in the Id column recalculates status: a row with an existing id
            // becomes Mapped, any other becomes Unmapped. The row is refreshed in either case so
            // its cells repaint.
            if (e.Column.FieldName == nameof(ImportMappingSelection<int>.Id) && (sender as GridView)?.GetRow(e.RowHandle) is IImportMappingSelection selection)
                selection.Status = selection.HasExistingId ? ImportMappingStatus.Mapped : ImportMappingStatus.Unmapped;
            (sender as GridView)?.RefreshRow(e.RowHandle);

            // ClearMappings disables these two buttons; any mapping edit turns them back on.
            simpleButton5.Enabled = true;
            simpleButton3.Enabled = true;
            SetAllWarningAppearance();
        }

        private void ClearMappings_Click(object sender, EventArgs e)
        {
            ClearMappings();
        }

        private async void SaveButton_Click(object sender, EventArgs e)
        {
            // Without pending rows there is nothing to save, so the method stops with a notice.
            if (_importedRows == null || _importedRows.Count == 0)
            {
                MessageBox.Show(this, "Import a station file before saving.", "Station Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            LockScreen();
            try
            {
                // Every review row is sent, whatever its action, unlike the process button, which
                // sends only rows marked Import. Stored stations are reloaded before the refresh
                // so the comparison sees the saved records.
                await DataAccess.ProcessChangesAsync(GetModelsForProcessing(_reviewRows));
                _existingStations = await DataAccess.GetAllStations(true);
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
            // Each loader only stores the editor returned by the lookups; the flag is not passed
            // on.
            LoadMineMappingEditor(await Lookups.GetMinesLookupEditor());
        }

        private async Task LoadLevelMappingEditorAsync(bool forceRefresh = false)
        {
            LoadLevelMappingEditor(await Lookups.GetLevelsLookupEditor());
        }

        private async Task LoadGroupMappingEditorAsync(bool forceRefresh = false)
        {
            LoadGroupMappingEditor(await Lookups.GetGroupsLookupEditor());
        }

        private async Task LoadUserMappingEditorAsync(bool forceRefresh = false)
        {
            LoadUserMappingEditor(await Lookups.GetUsersLookupEditor());
        }

        /// <summary>
        /// Runs synchronously despite the Task return type. With pending rows, the review list is
        /// rebuilt with default actions, so earlier decisions are not carried over as they are in
        /// RefreshReviewGridFromCurrentPending.
        /// </summary>
        private async Task RefreshGridAsync()
        {
            if (_importedRows == null || _importedRows.Count == 0)
            {
                RefreshReviewGridFromCurrentPending();
                return;
            }

            _mappedReviewRows = ApplyCurrentMappings(_importedRows);
            _reviewSummary = DeduplicateMappedRows(_mappedReviewRows, _existingStations);
            SetMappedReviewSummary(_reviewSummary);

            DisplayReviewRowsReadyForApproval(_reviewRows.Count);
        }

        private void ClearImportedStations()
        {
            // The BindingSource is emptied here and then rebound to a fresh empty list by
            // ClearParsedRowsAndUi.
            BindingSource.Clear();
            _importedRows = new List<ImportedStationRow>();
            ClearParsedRowsAndUi();
        }

        private void ClearMappings()
        {
            // Each selection is reset while its imported name stays in the list, so the names can
            // be mapped again. The lists themselves are emptied only by ClearParsedRowsAndUi.
            foreach (var mineMapping in _mineMappings)
                mineMapping.ClearMapping();

            foreach (var levelMapping in _levelMappings)
                levelMapping.ClearMapping();

            foreach (var groupMapping in _groupMappings)
                groupMapping.ClearMapping();

            foreach (var userMapping in _userMappings)
                userMapping.ClearMapping();

            simpleButton5.Enabled = false;
            simpleButton3.Enabled = false;
        }

        private List<StationDataModel> GetModelsForProcessing(IList<StationImportReviewRow> reviewRows)
        {
            // Every given row becomes a model through ToModel, whatever its action; any filtering
            // by action is left to the caller.
            return reviewRows.Select(ToModel).ToList();
        }

        private static StationImportAnalysisSummary DeduplicateMappedRows(
            IEnumerable<MappedImportedStationRow> mappedRows,
            IEnumerable<StationDataModel> existingStations)
        {
            // A null input gives an empty summary, so the review grid and count labels show
            // nothing.
            var summary = new StationImportAnalysisSummary();
            if (mappedRows == null)
                return summary;

            // Stored stations are keyed by mine and station name, so a station stored offline
            // (with a negative Id) matches as well. When several stations share a key, the first
            // one wins instead of throwing on a duplicate key.
            var existingByName = (existingStations ?? Enumerable.Empty<StationDataModel>())
                .Where(station => station != null && station.Id != 0)
                .GroupBy(station => $"{station.MineId}|{Normalize(station.StationName)}", StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            // Each row's key has the same form as the stored keys. For example, mine 3 with
            // station "  North Drive " gives "3|North Drive" after trimming, and this also matches
            // a stored "north drive" in mine 3 because the dictionary ignores case.
            foreach (var mappedRow in mappedRows)
            {
                // Null rows, and rows without a source, are skipped and appear neither in the
                // summary nor on the review grid.
                if (mappedRow == null || mappedRow.SourceRow == null)
                    continue;

                // A row with any mapping still unresolved is reported as New and ignored. It is
                // never compared with stored data, because its ids are not final yet.
                if (mappedRow.IsIgnored)
                {
                    summary.Results.Add(new StationImportAnalysisResult
                    {
                        ImportedRow = mappedRow,
                        Status = ImportedStationStatus.NewStation,
                        Ignored = true,
                        IgnoreReason = "Missing mine, level, group, or user mapping. This row will need to be reviewed before a save."
                    });
                    continue;
                }

                // Imported rows are matched on mine and station name against the stored
                // stations. No match means the row is a new station.
                if (!existingByName.TryGetValue($"{mappedRow.MineId}|{Normalize(mappedRow.SourceRow.StationName)}", out var existingStation))
                {
                    summary.Results.Add(new StationImportAnalysisResult { ImportedRow = mappedRow, Status = ImportedStationStatus.NewStation });
                    continue;
                }

                // The row counts as identical only when every compared field matches. The
                // description is compared after normalizing, with an ordinal match, so adding a
                // field here changes which rows are flagged Conflict.
                var row = mappedRow.SourceRow;
                // Numbers count as equal only when both are missing or both hold the same value. A
                // stored area of 12.5 against an empty imported cell therefore makes the row a
                // Conflict.
                var isIdentical =
                    existingStation.MineId == mappedRow.MineId &&
                    existingStation.LevelId == mappedRow.LevelId &&
                    existingStation.GroupId == mappedRow.GroupId &&
                    existingStation.RecordedById == mappedRow.RecordedById &&
                    !HasDifferentDescription(existingStation.Description, row.Description) &&
                    !HasDifferentOptionalNumber(existingStation.X, row.X) &&
                    !HasDifferentOptionalNumber(existingStation.Y, row.Y) &&
                    !HasDifferentOptionalNumber(existingStation.Z, row.Z) &&
                    !HasDifferentOptionalNumber(existingStation.Area, row.Area);

                // An existing station with any differing value is reported as Conflict. The user
                // must set an action on the review grid before it is saved.
                summary.Results.Add(new StationImportAnalysisResult
                {
                    ImportedRow = mappedRow,
                    ExistingStationId = existingStation.Id,
                    Status = isIdentical ? ImportedStationStatus.ExactDuplicate : ImportedStationStatus.Conflict
                });
            }

            return summary;
        }

        /// <summary>
        /// Rows whose mappings are incomplete start undecided; the others take the default action
        /// for their status.
        /// </summary>
        private static BindingList<StationImportReviewRow> CreateReviewRows(StationImportAnalysisSummary analysis)
        {
            // One review row is created per result, in result order, which keeps review positions
            // aligned with the analysis.
            var rows = new BindingList<StationImportReviewRow>();
            foreach (var item in analysis.Results)
                rows.Add(new StationImportReviewRow(item) { Action = item.Ignored ? ImportReviewAction.Undecided : GetDefaultReviewAction(item.Status) });
            return rows;
        }

        private static bool MatchesLocation(MappedImportedStationRow row, StationDataModel station)
        {
            // The name is compared exactly, with case and surrounding spaces significant, together
            // with the mine, level and group ids.
            return row.SourceRow.StationName == station.StationName &&
                   row.MineId == station.MineId &&
                   row.LevelId == station.LevelId &&
                   row.GroupId == station.GroupId;
        }

        private static bool HasDifferentDescription(string leftValue, string rightValue)
        {
            // Null and whitespace-only values both become empty after trimming, so a stored null
            // and an imported "  " count as the same. Inner spaces and case still count: "Drift A"
            // differs from "drift a".
            return !string.Equals(Normalize(leftValue), Normalize(rightValue), StringComparison.Ordinal);
        }

        private static bool HasDifferentOptionalNumber(double? leftValue, double? rightValue)
        {
            // A value present on one side only is a difference; when both sides are present, they
            // are compared with double.Equals. For example, 4.0 against null is different, and
            // null against null is not.
            return leftValue.HasValue != rightValue.HasValue ||
                   (leftValue.HasValue && !leftValue.Value.Equals(rightValue.GetValueOrDefault()));
        }

        private static bool HasDifferentOptionalInteger(int? leftValue, int? rightValue)
        {
            // Same rule for integers: presence must match on both sides, and then the values must
            // be equal.
            return leftValue.HasValue != rightValue.HasValue ||
                   (leftValue.HasValue && leftValue.Value != rightValue.GetValueOrDefault());
        }

        /// <summary>
        /// Conflicting source rows start with no action so the user must decide. Every other
        /// status defaults to Import.
        /// </summary>
        private static ImportReviewAction GetDefaultReviewAction(ImportedStationStatus sourceStatus)
        {
            return sourceStatus == ImportedStationStatus.Conflict
                ? ImportReviewAction.Undecided
                : ImportReviewAction.Import;
        }

        /// <summary>
        /// Gates HandleTabPageSelectionEvent. EnableTabPageSelectionEvents sets it and that
        /// handler's finally block clears it, so after one handled tab change the flag must be set
        /// again before the next one is handled.
        /// </summary>
        private bool tabPageSelectionEventActive = false;

        private void EnableTabPageSelectionEvents()
        {
            Boolean original = tabPageSelectionEventActive;

            // On tab index 2 with names still unmapped, the flag keeps its previous value and the
            // mapping warning is shown. In every other case the flag is turned on.
            if (xtraTabControl1.SelectedTabPageIndex == 2 && HasUnmappedNames())
                HandleMapValues();
            else
                tabPageSelectionEventActive = true;

            // Control states are updated only when the flag actually changed.
            if (original != tabPageSelectionEventActive)
                ToggleActivity(xtraTabControl1.SelectedTabPage);
        }

        private async void HandleTabPageSelectionEvent(object sender, TabPageChangedEventArgs e)
        {
            if ((sender == xtraTabControl1) && tabPageSelectionEventActive)
            {
                try
                {
                    // Tab index 2 shows the mapping warning when names are unmapped, and index 3
                    // shows the undecided-rows warning when rows lack an action.
                    if (xtraTabControl1.SelectedTabPageIndex == 2 && HasUnmappedNames()) HandleMapValues();
                    if (xtraTabControl1.SelectedTabPageIndex == 3 && HasUndecidedRows()) HandleChangeValues();

                    // Selecting the last tab reloads the stored stations and re-runs the
                    // comparison. forceRefresh is always true here, because this branch runs only
                    // while the flag is set.
                    if (xtraTabControl1.TabPages.Count == xtraTabControl1.SelectedTabPageIndex + 1)
                    {
                        var forceRefresh = tabPageSelectionEventActive;
                        LockScreen();
                        await ShowProgressAsync(ProcessSelectedTabLoad(forceRefresh), "Refreshing", "processing mine lookup");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message);
                }
                finally
                {
                    // The flag is cleared after every handled change, even on failure.
                    // UnlockScreen runs even when the screen was not locked above.
                    tabPageSelectionEventActive = false;
                    UnlockScreen();
                }
            }
            // Control states follow the new page whether or not the change was handled above.
            ToggleActivity(e.Page);
        }

        private void ToggleActivity(XtraTabPage selectedTabPage)
        {
            TogglePanelActivity(tabPageFile, selectedTabPage);
            TogglePanelActivity(uiDuplicateGroupPage, selectedTabPage);
            TogglePanelActivity(tabPageMapping, selectedTabPage);
            TogglePanelActivity(tabPageChanges, selectedTabPage);
            TogglePanelActivity(tabPageConflict, selectedTabPage);
        }

        private void TogglePanelActivity(XtraTabPage previousPage, XtraTabPage setPage)
        {
            // Pages are compared by caption: a listed page whose caption differs from the selected
            // one has its controls disabled. The selected page's controls are enabled on each of
            // the five calls.
            if (previousPage != null && previousPage.Text != setPage.Text)
                ToggleStatesOfAllChildControls(previousPage, false);

            ToggleStatesOfAllChildControls(setPage, true);
        }

        private void ToggleStatesOfAllChildControls(Control particularControl, Boolean state)
        {
            // Nested tab controls come first in the order, followed by the other controls in
            // tab-index order.
            particularControl.Controls.Cast<Control>()
                .OrderBy(e1 => e1 is XtraTabControl ? 0 : e1.TabIndex)
                .ToList().ForEach(e1 =>
                {
                    // For a nested tab control, the children of every control on each of its pages
                    // are disabled, whatever state is being set. The nested control itself then
                    // takes the state like any other child.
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
            // Nothing happens when there is no focused data row.
            if (_reviewRows == null || reviewGridView.FocusedRowHandle < 0)
                return;

            var row = reviewGridView.GetRow(reviewGridView.FocusedRowHandle) as StationImportReviewRow;
            if (row == null)
                return;

            // The status from the analysis is kept; only the decision changes.
            row.Action = value;

            // The row is repainted, then focus moves through the handle for index -1 and on to the
            // first row, so focus ends on row 0 after each decision.
            reviewGridView.RefreshRow(reviewGridView.FocusedRowHandle);
            reviewGridView.FocusedRowHandle = reviewGridView.GetRowHandle(-1);
            reviewGridView.FocusedRowHandle = reviewGridView.GetRowHandle(0);
        }

        /// <summary>
        /// Every visible row that still has no action is marked Ignore. Rows that already have an
        /// action keep it.
        /// </summary>
        private void RecordExcludeDecision()
        {
            // The loop runs to the data row count but takes handles in visible order, so the rows
            // reached follow the current sort and filter.
            for (int i = 0; i < reviewGridView.DataRowCount; i++)
            {
                var rowHandle = reviewGridView.GetVisibleRowHandle(i);

                if (reviewGridView.GetRow(rowHandle) is StationImportReviewRow row && row.Action == ImportReviewAction.Undecided)
                    row.Action = ImportReviewAction.Ignore;

                reviewGridView.RefreshRow(rowHandle);
            }
        }

        private void InitializeReviewColors()
        {
            // New stations are shown in the created colour, fixed once it is set.
            if (_createdColorLocked)
                return;
            // Called from both constructors; the lock makes the first assignment the only one.
            _createdBackColor = LightGreen;
            _createdColorLocked = true;
        }

        private void LockScreen()
        {
            // Only the tab control is disabled, together with the wait cursor; controls outside it
            // stay usable.
            xtraTabControl1.Enabled = false;
            UseWaitCursor = true;
        }

        private void UnlockScreen()
        {
            xtraTabControl1.Enabled = true;
            UseWaitCursor = false;
        }

        private async Task ShowProgressAsync(Task task, string caption, string description)
        {
            // The task is already running when it is passed in. Progress is shown around waiting
            // for it and is closed even when the task fails, after which the exception propagates.
            ShowProgress(caption, description);
            try
            {
                await task;
            }
            finally
            {
                CloseProgress();
            }
        }

        private async Task<T> ShowProgressAsync<T>(Task<T> task, string caption, string description)
        {
            // The first await handles the progress display and rethrows any failure. The task has
            // completed by then, so the second await only yields its result.
            await ShowProgressAsync((Task)task, caption, description);
            return await task;
        }

        /// <summary>
        /// Colours the headers of the tabs that still need the user: names left unmapped and rows
        /// left undecided. A warning that no longer applies is cleared.
        /// </summary>
        private void SetAllWarningAppearance()
        {
            // Headers are cleared to Color.Empty once nothing is pending, so the warning colour
            // reflects only the current state.
            tabPageMapping.AppearanceHeader.BackColor = HasUnmappedNames() ? LightBlue : Color.Empty;
            uiDuplicateGroupPage.AppearanceHeader.BackColor = HasUndecidedRows() ? LightBlue : Color.Empty;
            if (!HasUnmappedNames())
                DisplayImporterWarning("mapping", "");
            if (!HasUndecidedRows())
                DisplayImporterWarning("changes", "");
        }

        /// <summary>
        /// A file row that cannot be imported as it stands (a name unmapped or missing) is shown in
        /// the warning colour.
        /// </summary>
        private void GridView1_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // The row handle is used directly as the index into _mappedReviewRows. The bounds
            // check stops a handle beyond that list from throwing.
            if (e.RowHandle >= 0 && e.RowHandle < _mappedReviewRows.Count && _mappedReviewRows[e.RowHandle].IsIgnored)
                e.Appearance.ForeColor = Color.Firebrick;
        }

        /// <summary>
        /// Reads every chosen file into one list of rows; nothing is applied to the form yet.
        /// </summary>
        internal async Task<(NoteImportProcessor.StationImportFileLoadResult LoadResult, int AppendedRowCount)> OpenAndAppendStationFilesAsync(string[] fileNames)
        {
            var loadResult = new NoteImportProcessor.StationImportFileLoadResult();
            // Files are read one after another, each on the thread pool. A failure in any file
            // propagates to the caller, and the rows already read are discarded with the result.
            foreach (var fileName in fileNames)
                loadResult.ImportedRows.AddRange((await Task.Run(() => NoteImportProcessor.ReadStationImportFile(fileName))).ImportedRows);
            // The appended count equals the number of rows read from these files and is shown in
            // the append question.
            return (loadResult, loadResult.ImportedRows.Count);
        }

        /// <summary>
        /// Appends the rows read to the list, adds their new names to the mapping lists (mapped to
        /// the stored item of the same name when there is one) and compares them with the stored
        /// stations.
        /// </summary>
        internal async Task ApplyImportedStationRowsAsync(NoteImportProcessor.StationImportFileLoadResult loadResult)
        {
            // Old and new rows are combined into a new list, and the BindingSource is pointed at
            // it so the file grid shows all of them.
            _importedRows = (_importedRows ?? new List<ImportedStationRow>()).Concat(loadResult.ImportedRows).ToList();
            BindingSource.DataSource = _importedRows;

            // Names from every pending row are passed, not only the new ones; names already listed
            // are skipped inside AddMappings.
            AddMappings(_mineMappings, NoteImportProcessor.GetUniqueMineNames(_importedRows), _mines, x => x.Id, x => x.Name);
            AddMappings(_levelMappings, NoteImportProcessor.GetUniqueLevelNames(_importedRows), _levels, x => x.Id, x => x.Name);
            AddMappings(_groupMappings, NoteImportProcessor.GetUniqueGroupNames(_importedRows), _groups, x => x.Id, x => x.Name);
            AddMappings(_userMappings, NoteImportProcessor.GetUniqueRecordedByNames(_importedRows), _users, x => x.Id, x => x.Name);

            await RefreshGridAsync();
            // Tab handling is re-armed after each file load, because the tab-change handler clears
            // its flag.
            EnableTabPageSelectionEvents();
        }

        /// <summary>
        /// A name already in the list keeps its mapping. A new name that matches a stored item by
        /// name or id is mapped to it (GridFormattingHelper.PopulateMappedItems); any other is added
        /// unmapped.
        /// </summary>
        private static void AddMappings<TLookup, TId>(BindingList<ImportMappingSelection<TId>> mappings, IEnumerable<string> importedNames,
            IEnumerable<TLookup> lookups, Func<TLookup, TId> getId, Func<TLookup, string> getName)
        {
            // Names already in the list are filtered out without regard to case, so "MAIN" is
            // skipped when "Main" is listed.
            var newNames = importedNames.Where(n => !mappings.Any(m => string.Equals(m.ImportedValue, n, StringComparison.OrdinalIgnoreCase))).ToList();
            GridFormattingHelper.PopulateMappedItems(mappings, newNames, lookups ?? Enumerable.Empty<TLookup>(), getId, getName, ImportMappingStatus.Mapped);
            // This check is case-sensitive. A new name that PopulateMappedItems did not add is
            // appended with only its imported name set.
            foreach (var name in newNames.Where(n => !mappings.Any(m => m.ImportedValue == n)))
                mappings.Add(new ImportMappingSelection<TId> { ImportedValue = name });
        }

        /// <summary>
        /// Empties the file rows, the mapping lists and the review, so the next file starts a new
        /// list.
        /// </summary>
        private void ClearParsedRowsAndUi()
        {
            _importedRows = new List<ImportedStationRow>();
            BindingSource.DataSource = _importedRows;
            _mineMappings.Clear();
            _levelMappings.Clear();
            _groupMappings.Clear();
            _userMappings.Clear();
            _mappedReviewRows = new List<MappedImportedStationRow>();
            _reviewSummary = new StationImportAnalysisSummary();
            // The empty summary rebinds an empty review list and sets the count labels to zero.
            SetMappedReviewSummary(_reviewSummary);
            DisplayReviewRowsReadyForApproval(0);
        }

        /// <summary>
        /// The four dictionaries are built from Mapped selections only, one per entity, and passed
        /// with the rows to NoteImportProcessor.ApplyMappings.
        /// </summary>
        private List<MappedImportedStationRow> ApplyCurrentMappings(List<ImportedStationRow> rows)
        {
            // Only names mapped to a stored item are applied; the rows of an unmapped or ignored
            // name are left ignored.
            return NoteImportProcessor.ApplyMappings(rows,
                NoteImportProcessor.BuildMappingDictionary(_mineMappings.Where(x => x.Status == ImportMappingStatus.Mapped)),
                NoteImportProcessor.BuildMappingDictionary(_levelMappings.Where(x => x.Status == ImportMappingStatus.Mapped)),
                NoteImportProcessor.BuildMappingDictionary(_groupMappings.Where(x => x.Status == ImportMappingStatus.Mapped)),
                NoteImportProcessor.BuildMappingDictionary(_userMappings.Where(x => x.Status == ImportMappingStatus.Mapped)));
        }

        private void SetMappedReviewSummary(StationImportAnalysisSummary summary)
        {
            // Replacing _reviewRows resets every action to its default for the row's status.
            // RefreshReviewGridFromCurrentPending restores earlier decisions after this call.
            _reviewRows = CreateReviewRows(summary);
            reviewGridControl.DataSource = _reviewRows;
            // These labels show the counts of new, exact-duplicate, conflicting and ignored rows
            // from the summary.
            labelControl12.Text = summary.NewStationCount.ToString();
            labelControl14.Text = summary.ExactDuplicateCount.ToString();
            labelControl16.Text = summary.ConflictCount.ToString();
            labelControl18.Text = summary.IgnoredRowCount.ToString();
            gridView1.RefreshData();
            gridView1.BestFitColumns();
            reviewGridView.BestFitColumns();
            SetAllWarningAppearance();
        }

        private void DisplayReviewRowsReadyForApproval(int count)
        {
            // The row count is passed in, while the Import, Ignore and Undecided counts are always
            // read from _reviewRows.
            labelControl2.Text = $"{count} station row{(count == 1 ? "" : "s")} ready for approval";
            labelControl20.Text = _reviewRows.Count(x => x.Action == ImportReviewAction.Import).ToString();
            labelControl22.Text = _reviewRows.Count(x => x.Action == ImportReviewAction.Ignore).ToString();
            labelControl24.Text = _reviewRows.Count(x => x.Action == ImportReviewAction.Undecided).ToString();
        }

        /// <summary>
        /// Applies the current mappings and compares the pending rows with the stored stations
        /// again. A decision already made (Import or Ignore) is kept for a row whose status has not
        /// changed (rows keep their order, new files being appended at the end).
        /// </summary>
        private void RefreshReviewGridFromCurrentPending()
        {
            // Values still open in an editor (a mapping or an action being chosen) are taken first.
            foreach (var view in new[] { reviewGridView, gridView2, gridView3, gridView4, gridView6 })
                view.CloseEditor();
            // The snapshot is taken before the rows are rebuilt, so the old decisions can be
            // copied by position.
            var previous = _reviewRows.ToList();
            _mappedReviewRows = ApplyCurrentMappings(_importedRows);
            _reviewSummary = DeduplicateMappedRows(_mappedReviewRows, _existingStations);
            SetMappedReviewSummary(_reviewSummary);
            // A decision carries over only when the row at the same position keeps its status. A
            // Conflict marked Ignore stays Ignore while it is still a Conflict, but falls back to
            // Import if a new mapping makes it a NewStation.
            for (int i = 0; i < previous.Count && i < _reviewRows.Count; i++)
                if (previous[i].Status == _reviewRows[i].Status && previous[i].Action != ImportReviewAction.Undecided)
                    _reviewRows[i].Action = previous[i].Action;
            DisplayReviewRowsReadyForApproval(_reviewRows.Count);
            SetAllWarningAppearance();
        }

        private void UpdateSelectedReviewRecord()
        {
            // After an action edit, the row is repainted and the action counts and tab warnings
            // are recalculated.
            reviewGridView.RefreshRow(reviewGridView.FocusedRowHandle);
            DisplayReviewRowsReadyForApproval(_reviewRows.Count);
            SetAllWarningAppearance();
        }

        private List<StationDataModel> GetReviewModelsForSelectedActions()
        {
            // Rows marked Ignore or left Undecided are left out of the batch.
            return GetModelsForProcessing(_reviewRows.Where(x => x.Action == ImportReviewAction.Import).ToList());
        }

        /// <summary>
        /// A row matched to a stored station updates that station with the imported values; any
        /// other row becomes a new station.
        /// </summary>
        private StationDataModel ToModel(StationImportReviewRow row)
        {
            // When a stored station matches ExistingStationId, that object from _existingStations
            // is reused and its values are overwritten. Otherwise a new model is filled in.
            var station = _existingStations?.FirstOrDefault(x => row.ExistingStationId == x.Id) ?? new StationDataModel();
            station.StationName = row.StationName;
            station.Description = row.Description;
            station.MineId = row.MineId;
            station.LevelId = row.LevelId;
            station.GroupId = row.GroupId;
            // An imported row with no user keeps the user already on the stored station.
            station.RecordedById = row.RecordedById ?? station.RecordedById;
            station.X = row.X;
            station.Y = row.Y;
            station.Z = row.Z;
            station.Area = row.Area;
            station.AreaUnit = row.AreaUnit;
            // Every model is flagged as modified so that the data access processes it as a change.
            station.IsModified = true;
            return station;
        }

        /// <summary>
        /// Saves the stations and returns how many were stored; the data access shows any that
        /// failed.
        /// </summary>
        private async Task<int> SaveStationsAsync(List<StationDataModel> stations)
        {
            await DataAccess.ProcessChangesAsync(stations);
            // Counts the models that come back with both IsNew and IsModified cleared after
            // processing. A model still carrying either flag is not counted.
            return stations.Count(x => !x.IsNew && !x.IsModified);
        }

        private void HighlightReviewColumn(RowCellStyleEventArgs e, Color color)
        {
            e.Appearance.BackColor = color;
        }

        private void HighlightSourceStatus(RowCellStyleEventArgs e, ImportedStationStatus status)
        {
            // New stations use the created colour, conflicts use MistyRose, and any other status,
            // such as an exact duplicate, is grey.
            e.Appearance.BackColor = status == ImportedStationStatus.NewStation ? _createdBackColor
                : status == ImportedStationStatus.Conflict ? Color.MistyRose : Color.Gainsboro;
        }

        private void HighlightAction(RowCellStyleEventArgs e, ImportReviewAction action)
        {
            // Import is green, Undecided is blue, and Ignore or any other action is grey.
            e.Appearance.BackColor = action == ImportReviewAction.Import ? LightGreen
                : action == ImportReviewAction.Undecided ? LightBlue : Color.Gainsboro;
        }

        /// <summary>
        /// Shows a warning for one area of the importer: the review rows ("row"), the mappings
        /// ("mapping") or the changes ("changes"). An empty message clears it.
        /// </summary>
        private void DisplayImporterWarning(string area, string message)
        {
            // "mapping" and "changes" select their own labels; any other area, including "row",
            // uses labelControl3.
            var label = area == "mapping" ? labelControl8 : area == "changes" ? labelControl10 : labelControl3;
            // Only changed text is written, since cell painting calls this method for every cell.
            if (label.Text != message)
                label.Text = message;
        }

        private void LoadMineMappingEditor(RepositoryItemLookUpEdit editor) => mineMappingEditor = editor;

        private void LoadLevelMappingEditor(RepositoryItemLookUpEdit editor) => levelMappingEditor = editor;

        private void LoadGroupMappingEditor(RepositoryItemLookUpEdit editor) => groupMappingEditor = editor;

        private void LoadUserMappingEditor(RepositoryItemLookUpEdit editor) => userMappingEditor = editor;

        private static string Normalize(string value)
        {
            // Null becomes empty and surrounding whitespace is removed; inner spaces and case are
            // kept.
            return (value ?? string.Empty).Trim();
        }

        private bool HasUnmappedNames()
        {
            // All four lists are checked as one sequence, so a single unmapped name in any of them
            // counts.
            return _mineMappings.Cast<IImportMappingSelection>().Concat(_levelMappings).Concat(_groupMappings).Concat(_userMappings)
                .Any(x => x.Status == ImportMappingStatus.Unmapped);
        }

        private void HandleMapValues()
        {
            DisplayImporterWarning("mapping", "Some imported names are not mapped yet: choose the stored item for each, then Accept on the Review tab.");
        }

        private bool HasUndecidedRows()
        {
            return _reviewRows.Any(x => x.Action == ImportReviewAction.Undecided);
        }

        private void HandleChangeValues()
        {
            DisplayImporterWarning("changes", "Some rows have no action yet: choose Import or Ignore for each on the Review tab.");
        }

        private async Task ProcessSelectedTabLoad(bool forceRefresh)
        {
            // After the reload, the review is rebuilt with earlier decisions carried forward by
            // position.
            _existingStations = await DataAccess.GetAllStations(forceRefresh);
            RefreshReviewGridFromCurrentPending();
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed when present, before the base dispose runs.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Grid editors that list the values of the import enums.
    /// </summary>
    internal static class NoteActions
    {
        /// <summary>
        /// Each access builds a new editor, so every grid column that reads one gets its own
        /// instance.
        /// </summary>
        public static RepositoryItemLookUpEdit NoteImportReviewAction => EnumEditor<ImportReviewAction>();

        /// <summary>
        /// The enum is fully qualified because this property has the same name as the enum.
        /// </summary>
        public static RepositoryItemLookUpEdit ImportedStationStatus => EnumEditor<BralaNex.Utils.ImportedStationStatus>();

        private static RepositoryItemLookUpEdit EnumEditor<T>()
        {
            // The list pairs each enum value with its name; the editor stores the value and
            // displays the name.
            return new RepositoryItemLookUpEdit
            {
                DataSource = Enum.GetValues(typeof(T)).Cast<T>().Select(x => new { Value = x, Name = x.ToString() }).ToList(),
                ValueMember = "Value",
                DisplayMember = "Name"
            };
        }
    }
}
